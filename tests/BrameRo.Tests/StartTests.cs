/*
 * Runs one login for each of the three language IDs and checks that the login form and the main
 * window show that language's texts. It also checks that the main window's toolbar and orders list
 * come with their image lists. Config.LanguageID is static state, so the test sets it before the
 * session starts and restores it afterwards.
 */
using System.Windows.Forms;
using Xunit;

namespace BrameRo.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Reads a private instance field by name through reflection and casts it to T. If no field
        /// has that name, GetField returns null and the call throws.
        /// </summary>
        private static T Field<T>(object oForm, string sName)
        {
            return (T)oForm.GetType().GetField(sName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(oForm);
        }

        [Theory]
        [InlineData(0, "Account", "Dealing")]
        [InlineData(1, "Счет", "Дилинг")]
        [InlineData(2, "账户", "交易")]
        public void LoginAndMainWindowsComeWithTheirLanguageAndPictures(int nLanguage, string sAccount, string sDealing)
        {
            // This is set before Start, while no window exists yet. The finally block puts it back
            // to 1 whatever the outcome, so other tests in the same process see ID 1.
            Config.LanguageID = nLanguage;
            try
            {
                using (StandInSession oSession = new StandInSession())
                {
                    oSession.Start();
                    AuthenticationForm oLogin = StandInSession.WaitFor(() => StandInSession.Find<AuthenticationForm>());
                    Assert.Equal(sAccount, Field<Label>(oLogin, "label1").Text);
                    oSession.LogIn("1001", "demo");
                    // The dealer's message that follows this login must be closed before the main
                    // window is awaited.
                    StandInSession.Close(o => o is MessageForm);
                    MainForm oMain = oSession.WaitForMainForm();
                    Assert.Equal(sDealing, oMain.DealingPage.Text);
                    // The counts show that the image lists were filled; an empty list would make
                    // the later icon checks meaningless.
                    Assert.Equal(11, Field<ToolBar>(oMain, "toolBar1").ImageList.Images.Count);
                    Assert.Equal(8, Field<ListView>(oMain, "ordersListView").SmallImageList.Images.Count);
                }
            }
            finally
            {
                Config.LanguageID = 1;
            }
        }
    }
}
