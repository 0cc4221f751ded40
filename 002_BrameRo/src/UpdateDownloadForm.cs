using System.Windows.Forms;
namespace BrameRo
{
	// PLACEHOLDER: replaced by the real form
	public class UpdateDownloadForm : Form
	{
		public void SetProgressMinMax() { }
	}
}
