/*
 * Holds one price alert: the instrument and quote field to watch, a threshold value, a comparison
 * rule, a sound file name and three state fields. Public fields and a parameterless constructor
 * let XmlSerializer read and write it, while sField is a derived display name that serialization
 * skips.
 */
using System.Xml.Serialization;

namespace BrameRo
{
    public class CAlert
    {
        public enum AlertRule : byte
        {
            More = 0,
            Less = 1,
        }
        public enum AlertState : sbyte
        {
            InWork = -1,
            Done = 0,
            Pause = 1,
        }
        public enum MusicState : sbyte
        {
            PlayNone = -1,
            PlayOne = 0,
            PlayAlways = 1,
        }

        public string m_sInstrumentName;
        /// <summary>
        /// One-letter code of the quote field; sField lists the letters that have a name.
        /// </summary>
        public char m_cInstrumentField;
        public float m_fValue;
        public string m_sSignalFileName;
        public AlertRule m_UpAlert;
        public AlertState m_GoingToState;
        public AlertState m_CurrentState;
        public MusicState m_MusicState;

        [XmlIgnore]
        public string sField
        {
            get
            {
                switch (m_cInstrumentField)
                {
                    case 'A': return "Ask";
                    case 'B': return "Bid";
                    case 'L': return "Last";
                    case 'P': return "Proc";
                    // Any other letter, including the '\0' of an object built by the empty
                    // constructor, gives null.
                    default: return null;
                }
            }
        }
        /// <summary>
        /// For XmlSerializer, which fills the fields from config.xml.
        /// </summary>
        public CAlert()
        {
        }
        public CAlert(string sInstrumentName, char cField, float fValue, 
            string sSignalFileName, AlertRule UpAlert,
            AlertState GoingToState, MusicState mMusicState)
        {
            // The current state is not taken as an argument: every alert built here starts as
            // InWork, with GoingToState stored separately beside it.
            m_fValue = fValue;
            m_sInstrumentName = sInstrumentName;
            m_cInstrumentField = cField;
            m_sSignalFileName = sSignalFileName;
            m_UpAlert = UpAlert;
            m_GoingToState = GoingToState;
            m_MusicState = mMusicState;
            m_CurrentState = AlertState.InWork;

        }
    }
}
