/*
 * Checks that every built-in picture decodes as an image with a width and that every language's
 * information has no empty text. The pictures and languages are taken from the enums, so any new
 * enum member is checked too.
 */
using System;
using System.Drawing;
using System.IO;
using CustumisationsM;
using Xunit;

namespace BrameRo.Tests
{
    public class CustumisationTests
    {
        [Fact]
        public void EveryPictureLoadsAndEveryLanguageHasItsTexts()
        {
            Custumisation oCustumisation = new Custumisation();
            foreach (Custumisation.PictName ePict in Enum.GetValues(typeof(Custumisation.PictName)))
            {
                using (Stream oStream = oCustumisation.GetPict(ePict))
                using (Bitmap oBitmap = new Bitmap(oStream))
                    Assert.True(oBitmap.Width > 0, ePict.ToString());
            }
            foreach (Custumisation.Lang eLang in Enum.GetValues(typeof(Custumisation.Lang)))
            {
                // Every public field is read as a string. Each language's entry in AllLang is
                // found by the enum's byte value.
                foreach (var oField in typeof(CustumisationInformation).GetFields())
                    Assert.False(string.IsNullOrEmpty((string)oField.GetValue(Custumisation.AllLang[(byte)eLang])), eLang + " " + oField.Name);
            }
        }
    }
}
