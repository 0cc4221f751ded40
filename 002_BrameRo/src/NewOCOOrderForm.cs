using System.Windows.Forms;
namespace BrameRo
{
	// PLACEHOLDER: replaced by the real form
	public class NewOCOOrderForm : Form
	{
		public void SetCurrentInstrumentPrice(CQuotesInstrument oInstrument, float fPrice) { }
		public void OnConfirmOCOOrderReceive() { }
		public void OnRejectOCOOrderReceive() { }
	}
}
