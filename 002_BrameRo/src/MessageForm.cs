using System.Windows.Forms;
namespace BrameRo
{
	// PLACEHOLDER: replaced by the real form
	public class MessageForm : Form
	{
		public void SetText(string sText) { }
	}
}
