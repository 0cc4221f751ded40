/*
 * Holds one news item: an ID, its text, a timestamp, a flag to highlight it in red, a flag to show
 * it expanded by default, a read flag and a published flag. Each is exposed through a plain
 * get/set pair with no validation.
 */
using System;

namespace BrameRo
{
    public class CNews
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Leaves every field at its default: ID 0, null text, DateTime.MinValue, and all flags
        /// false.
        /// </summary>
        public CNews()
        {
        }

        /// <summary>
        /// Sets everything except the read and published flags, which stay false until they are
        /// assigned.
        /// </summary>
        public CNews(int nID, string sText, DateTime dtDateTime, bool bRed, bool bExtended)
        {
            this.m_nID = nID;
            this.m_sText = sText;
            this.m_dtDateTime = dtDateTime;
            this.m_bRed = bRed;
            this.m_bExtended = bExtended;
        }
        #endregion

        #region FIELDS
        int     m_nID;
        string  m_sText;
        DateTime m_dtDateTime;
        bool    m_bRed;     // Если истина, то выделить красным.
        bool    m_bExtended;// True - Отображать по умолчанию расширенно, False - отображать по умолчанию в свернутом состоянии.
        /// <summary>
        /// Public field with no matching property, so callers read and write it directly.
        /// </summary>
        public  bool m_bReaded;

        bool    m_IsPublished;
        #endregion

        #region PROPERTYS
        public int nID
        {
            set
            {
                m_nID = value;
            }
            get
            {
                return m_nID;
            }
        }

        public string sText
        {
            set
            {
                m_sText = value;
            }
            get
            {
                return m_sText;
            }
        }

        public DateTime dtDateTime
        {
            set
            {
                m_dtDateTime = value;
            }
            get
            {
                return m_dtDateTime;
            }
        }

        public bool bRed
        {
            set
            {
                m_bRed = value;
            }
            get
            {
                return m_bRed;
            }
        }

        public bool bExtended
        {
            set
            {
                m_bExtended = value;
            }
            get
            {
                return m_bExtended;
            }
        }

        /// <summary>
        /// True - если запись была опубликована.
        /// </summary>
        public bool bIsPublished
        {
            // Neither constructor sets this, so a new item reads as unpublished until this setter
            // is called.
            set
            {
                m_IsPublished = value;
            }
            get
            {
                return m_IsPublished;
            }
        }
        #endregion
    }
}
