using System.Windows.Forms;
namespace BrameRo
{
	// PLACEHOLDER: replaced by the real form
	public class NewOrderForm : Form
	{
		public string sCurrentInstrumentName { get { return ""; } set { } }
		public void SetOrderAsDefault(COrder oOrder) { }
		public void SetCurrentInstrumentPrice(CQuotesInstrument oInstrument, float fPrice) { }
		public void OnConfirmOrderReceive() { }
		public void OnRejectOrderReceive() { }
	}
}
