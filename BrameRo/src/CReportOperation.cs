using System;

namespace BrameRo
{
    //--
    //трейдинговая операция
    public class CReportOperation
    {
        //--
        //конструктор
        public CReportOperation()
        {
            // NaN marks a rate that was never filled in. Check it with float.IsNaN, because a
            // comparison with NaN is always false.
            m_fRate = float.NaN;
        }

        //--
        //дата
        public DateTime m_oDateTime;

        //--
        //инструмент
        public CInstrument m_oInstrument;

        //--
        //объем
        public float m_fLot;

        //--
        //курс 
        public float m_fRate;

        //--
        //тип операции
        public byte m_nID;

        //--
        //прибыль
        public float m_fProfit;

        //--
        //комиссионное вознаграждение
        public float m_fCommission;

        //--
        //комментарии к операции
        public string m_sComment;

        //--
        //сведения об изменении депозита при выполнении операции
        public float m_fDeposit;

        //--
        //строковое представление 
        public override string ToString()
        {
            return sName;
        }


        //--
        //наименование типа операции
        public string sName
        {
            get
            {
                // m_nID is an index into the localized operation names. An ID beyond the list
                // gives null, so ToString can also return null.
                if (m_nID >= 0 && m_nID < Program.m_oLocalization.arOperationNames.Count)
                {
                    return Program.m_oLocalization.arOperationNames[m_nID];
                }
                return null;
            }
        }
    }
}
