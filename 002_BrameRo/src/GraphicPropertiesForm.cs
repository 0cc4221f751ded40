using System.Windows.Forms;
namespace BrameRo
{
	// PLACEHOLDER: replaced by the real form
	public class GraphicPropertiesForm : Form
	{
		public TabControl tabControl1 = new TabControl();
		public TabPage CandlesPage = new TabPage();
		public CheckBox RightScaleCheckBox = new CheckBox(), LeftScaleCheckBox = new CheckBox(), LastCandleIndicatorCheckBox = new CheckBox(), LocatorCheckBox = new CheckBox(), LocatorTransparentCheckBox = new CheckBox(), TradingCheckBox = new CheckBox();
		public ComboBox comboBox5 = new ComboBox(), FontSizeComboBox = new ComboBox();
		public DateTimePicker dateTimePicker1 = new DateTimePicker();
		public PictureBox pictureBox3 = new PictureBox(), pictureBox4 = new PictureBox(), GridColorPictureBox = new PictureBox(), FontColorPictureBox = new PictureBox(), BGColorPictureBox = new PictureBox();
		public TextBox textBox1 = new TextBox();
	}
}
