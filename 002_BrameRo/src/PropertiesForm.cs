using System.Windows.Forms;
namespace BrameRo
{
	// PLACEHOLDER: replaced by the real form
	public class PropertiesForm : Form
	{
	}
}
