using System.Windows.Forms;
namespace BrameRo
{
	// PLACEHOLDER: replaced by the real form
	public class AddAlertForm : Form
	{
		public ComboBox InstrumentCombo = new ComboBox();
		public ComboBox TypeCombo = new ComboBox();
		public TextBox PriceTextBox = new TextBox();
		public TextBox SignalTextBox = new TextBox();
		public AddAlertForm() { }
		public AddAlertForm(CAlert oAlert) { }
		public CAlert.AlertRule GetRule() { return CAlert.AlertRule.More; }
		public CAlert.AlertState GetFutureState() { return CAlert.AlertState.Done; }
		public CAlert.MusicState GetMusicCount() { return CAlert.MusicState.PlayOne; }
	}
}
