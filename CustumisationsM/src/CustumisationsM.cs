/*
 * Supplies per-language branding, contact text and update links, plus embedded logo images. A
 * static constructor fills one CustumisationInformation entry per Lang value in the shared static
 * AllLang array, indexed by casting the enum to byte. Callers then read AllLang[(byte)someLang],
 * and the type initializer has already run by then. GetPict maps a PictName to a manifest resource
 * stream, looked up relative to the runtime type.
 */
using System;
using System.IO;
using System.Reflection;

namespace CustumisationsM
{
    public class Custumisation
    {
        /// <summary>
        /// The enum values are the AllLang indexes: English 0, Russian 1, Chinese 2. A new value
        /// needs LangCount raised and its entry filled in the static constructor, or its fields
        /// stay null.
        /// </summary>
        public enum Lang : byte { English, Russian, Chinese };

        public enum PictName : byte { BigLogo, SmallLogo, Lightning };
        /// <summary>
        /// Returns the manifest stream for the picture, which the caller should dispose. A value
        /// outside the three cases, such as (PictName)7, yields Stream.Null. A missing resource
        /// yields null from GetManifestResourceStream.
        /// </summary>
        public Stream GetPict(PictName somePict)
        {
            // The assembly and namespace both come from the runtime type, so a subclass declared
            // elsewhere would search its own assembly and namespace.
            Assembly currentAssembly = this.GetType().Assembly;
            // This default makes unmatched enum values return an empty stream rather than null.
            Stream myImage = Stream.Null;

            switch (somePict)
            {
                case PictName.Lightning:
                    {
                        // The name is prefixed with the type's namespace, giving
                        // "CustumisationsM.Images.ZigZag.PNG" for this class. Resource lookup is
                        // case-sensitive, so the ".PNG" casing must match the embedded file.
                        myImage = currentAssembly.GetManifestResourceStream(this.GetType(), "Images.ZigZag.PNG");
                        break;
                    }
                case PictName.SmallLogo:
                    {
                        myImage = currentAssembly.GetManifestResourceStream(this.GetType(), "Images.csLogoFx.png");
                        break;
                    }
                case PictName.BigLogo:
                    {
                        myImage = currentAssembly.GetManifestResourceStream(this.GetType(), "Images.csBigLogoFx.png");
                        break;
                    }
            }

            return myImage;
        }

        /// <summary>
        /// Static field initializers run in textual order, so LangCount is already 3 when AllLang
        /// is sized. If the two lines were swapped, the array would have length 0 and every index
        /// in the static constructor would throw.
        /// </summary>
        public static int LangCount = 3;
        /// <summary>
        /// The struct elements start with every string field null. Assigning through
        /// AllLang[i].field writes into the array element itself, because array elements of a
        /// struct type are variables, not copies.
        /// </summary>
        public static CustumisationInformation[] AllLang = new CustumisationInformation[LangCount];

        /// <summary>
        /// The runtime runs this once, before the first access to a static member or the first
        /// instance.
        /// </summary>
        static Custumisation()
        {
            AllLang[(byte)Lang.Russian].qsNameProductCompany = @"Торгово-аналитическая биржевая система Румус2";
            AllLang[(byte)Lang.Russian].qsNameCompany = @"Sample Brokerage";
            AllLang[(byte)Lang.Russian].qsConnectInfo = "Единая справочная служба:(000) 555-01-00"+"\n"
                +"e-mail: mail@broker.example"+"\n"+"Техподдержка: support@broker.example"+"\n"
                +"Телефон для связи с дилерами (заключение сделок по телефону):"
                +"(000) 555-01-01";
            AllLang[(byte)Lang.Russian].qsShortNameProduct = @"Brivivo2";
            AllLang[(byte)Lang.Russian].qsNameSite = "www.broker.example";
            AllLang[(byte)Lang.Russian].qsNameSiteForexAddress = "http://www.broker.example";
            AllLang[(byte)Lang.Russian].qsCopyRights = "Все права на торговую марку и имя продукта защищены.";
            AllLang[(byte)Lang.Russian].RegisterDemoAccountUrl = "http://pda.broker.example/pda_vaccounts/";
            AllLang[(byte)Lang.Russian].DistribNetAddressToDownloadNewVersion = "http://download.broker.example/Mobile/PDA/ru/BrameRo.CAB";
            AllLang[(byte)Lang.Russian].DisconnectMessage = "Внимание! Соединение с интернетом потеряно. Повторять попытки соединения?";

            AllLang[(byte)Lang.English].qsNameProductCompany = "Trading and Technical Analysis system Brivivo2";
            AllLang[(byte)Lang.English].qsNameCompany = "Sample Brokerage";
            AllLang[(byte)Lang.English].qsConnectInfo = "Customer support: http://broker-intl.example/feedback/" + "\n"
                + "Contact phone：+1 (800) 555-0100";
            AllLang[(byte)Lang.English].qsShortNameProduct = "Brivivo2";
            AllLang[(byte)Lang.English].qsNameSite = "www.broker-intl.example";
            AllLang[(byte)Lang.English].qsNameSiteForexAddress = "http://www.broker-intl.example";
            AllLang[(byte)Lang.English].qsCopyRights = "All rigths are protect.";
            AllLang[(byte)Lang.English].RegisterDemoAccountUrl = "http://www.broker-intl.example/forex-demo";
            AllLang[(byte)Lang.English].DistribNetAddressToDownloadNewVersion = "http://download.broker.example/Mobile/PDA/ru/BrameRo.CAB";
            AllLang[(byte)Lang.English].DisconnectMessage = "Attention! Connection with internet was lost. Try again to connect?";

            AllLang[(byte)Lang.Chinese].qsNameProductCompany = "Brivivo2" + @"交易分析平台";
            AllLang[(byte)Lang.Chinese].qsNameCompany = "Sample Brokerage";
            {
                string qsChineseSalesDepartment = "销售部";
                string qsChineseClientSupportDepartment = "客户服务";
                string qsChinesePhoneHeader = "联系电话";
                string qsChinesePhoneByOrderDescription = "通过电话进行下单";
                // Placeholder {0} is "\n", so the text starts with a newline and puts each of the
                // three lines after one. {1}–{3} label the email and phone lines, and {4} follows
                // the phone in parentheses.
                AllLang[(byte)Lang.Chinese].qsConnectInfo = String.Format("{0}" +
                                                                          @"{1}：sales@broker-cn.example{0}" +
                                                                          @"{2}：support@broker-cn.example{0}" +
                                                                          @"{3}：+86 (0)000-55500100 （{4}）",
                            /*0*/ "\n",
                            /*1*/ qsChineseSalesDepartment,
                            /*2*/ qsChineseClientSupportDepartment,
                            /*3*/ qsChinesePhoneHeader,
                            /*4*/ qsChinesePhoneByOrderDescription);
            }

            AllLang[(byte)Lang.Chinese].qsShortNameProduct = @"Brivivo2";
            AllLang[(byte)Lang.Chinese].qsNameSiteForexAddress = "http://www.broker-cn.example";
            AllLang[(byte)Lang.Chinese].qsNameSite = "www.broker-cn.example";
            AllLang[(byte)Lang.Chinese].qsCopyRights = "All rigths are protect.";
            AllLang[(byte)Lang.Chinese].RegisterDemoAccountUrl = "http://www.broker-cn.example/forex-demo-cn";
            AllLang[(byte)Lang.Chinese].DistribNetAddressToDownloadNewVersion = "http://download.broker.example/Mobile/PDA/ru/BrameRo.CAB";
            AllLang[(byte)Lang.Chinese].DisconnectMessage = "注意！网络中断。请重新链接。";
        }
    }
    /// <summary>
    /// This is a mutable struct, so copying AllLang[i] into a local and editing the copy leaves the
    /// array entry unchanged.
    /// </summary>
    public struct CustumisationInformation
    {
        public string qsNameProductCompany;
        public string qsNameCompany;
        public string qsConnectInfo;
        public string qsShortNameProduct;
        public string qsNameSite;
        public string qsNameSiteForexAddress;
        public string qsCopyRights;
        public string RegisterDemoAccountUrl;
        public string DistribNetAddressToDownloadNewVersion;
        public string DisconnectMessage;
    }
}
