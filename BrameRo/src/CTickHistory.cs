/*
 * Holds one tick: a name, a one-letter field code, a value, a volume, a time, X/Y integers and a
 * list of CSymbol objects looked up by period. CompareTo orders ticks by time, so a list of them
 * sorts chronologically.
 */
using System;
using System.Collections.Generic;

namespace BrameRo
{
	public class CTickHistory : IComparable 
	{
		public List<CSymbol> m_arSymbols;

		public CTickHistory()
		{
			m_fValue	= -1;
			m_arSymbols	= new List<CSymbol>();
			miX			= 0;
			miY			= 0;
		}
		private string m_sName;
		public string sName
		{
			get
			{
				return m_sName;
			}
			set
			{
				m_sName = value;
			}
		}

		
		private char m_cField;
		/// <summary>
		/// Maps the one-letter code to a word; any other code, including the '\0' of a new object,
		/// gives null.
		/// </summary>
		public string sField
		{
			get
			{
				switch(m_cField)
				{
				case 'A':
					return "Ask";
				case 'B':
					return "Bid";
				case 'L':
					return "Last";
				case 'P':
					return "Proc";
				default:
					return null;
				}
			}
		}
		public char cField
		{
			get
			{
				return m_cField;
			}
			set
			{
				m_cField = value;
			}
		}
		private float m_fValue;
		public float fValue
		{
			get
			{
				return m_fValue;
			}
			set
			{
				m_fValue = value;
			}
		}
		private float m_fVolume;
		public float fVolume
		{
			get
			{
				return m_fVolume;
			}
			set
			{
				m_fVolume = value;
			}
		}

		private System.DateTime m_dtValueTime;
		public System.DateTime dtValueTime
		{
			get
			{
				return m_dtValueTime;
			}
			set
			{
				m_dtValueTime = value;
			}
		}
		/// <summary>
		/// Linear scan that returns the first symbol whose period string equals sPeriod, or null
		/// when none does, so with duplicate periods only the first is ever found.
		/// </summary>
		public CSymbol GetSymbol(string sPeriod)
		{
			CSymbol oSymbol = null;
			foreach(CSymbol sym in this.m_arSymbols)
			{
				if(sym.sPeriod == sPeriod)
				{
					oSymbol = sym;
					break;
				}
			}

			return oSymbol;
		}
		public void AddSymbol(string sPeriod)
		{

		}

		private int miX;
		private int miY;

		public int X
		{
			get
			{
				return miX;
			}
			set
			{
				miX = value;
			}
		}
		public int Y
		{
			get
			{
				return miY;
			}
			set
			{
				miY = value;
			}
		}

		#region IComparable Members

		/// <summary>
		/// An object of another type throws InvalidCastException, and a null argument fails on the
		/// field access; equal times compare as 0.
		/// </summary>
		public int CompareTo(object obj)
		{
			CTickHistory oTick = (CTickHistory)obj;

			return this.m_dtValueTime.CompareTo(oTick.m_dtValueTime);
		}

		#endregion
	}
}
