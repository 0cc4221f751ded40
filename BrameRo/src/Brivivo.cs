/*
 * Rotates the display. devicemodeW is a 192-byte buffer that mirrors the wide-character DEVMODE
 * layout, with each property reading or writing a fixed byte offset. CScreenRotate fills only the
 * orientation field, marks it in dmFields and passes the raw bytes to ChangeDisplaySettingsEx in
 * coredll.dll. ChangeModeByNorm turns a current angle and a target angle into the absolute angle
 * that ChangeMode expects.
 */
using System;

namespace BrameRo
{
	/// <summary>
	/// Offsets must not overlap and must stay inside the 192 bytes; the last field, at 188, ends
	/// exactly at 192. The two strings take 64 bytes each, at 0 and at 102, because the next fields
	/// start at 64 and at 166.
	/// </summary>
	public class devicemodeW : SelfMarshalledStruct
	{
		/// <summary>
		/// dmSize carries the buffer length, 192, so the receiving API can tell which layout it was
		/// given; changing the size passed to base changes this value too.
		/// </summary>
		public devicemodeW() : base(192) { dmSize = (System.UInt16) this.Data.Length; }
		public  System.String dmDeviceName              {get { return GetStringUni(0,64);}				set{SetStringUni(value, 0, 64);}}
		public  System.UInt16 dmSpecVersion	            {get { return GetUInt16(64);}					set{SetUInt16(64, value);}}
		public  System.UInt16 dmDriverVersion           {get { return GetUInt16(66);}					set{SetUInt16(66, value);}}
		public  System.UInt16 dmSize                    {get { return GetUInt16(68);}					set{SetUInt16(68, value);}}
		public  System.UInt16 dmDriverExtra             {get { return GetUInt16(70);}					set{SetUInt16(70, value);}}
		public  DM_Fields     dmFields                  {get { return (DM_Fields) GetUInt32(72);}		set{SetUInt32(72, (uint)value);}}
		public  DM_Orient     dmOrientation             {get { return (DM_Orient) GetInt16(76);}		set{SetInt16(76, (Int16)value);}}
		public  System.Int16  dmPaperSize               {get { return GetInt16(78);}					set{SetInt16(78, value);}}
		public  System.Int16  dmPaperLength		        {get { return GetInt16(80);}					set{SetInt16(80, value);}}
		public  System.Int16  dmPaperWidth	            {get { return GetInt16(82);}					set{SetInt16(82, value);}}
		public  System.Int16  dmScale                   {get { return GetInt16(84);}					set{SetInt16(84, value);}}
		public  System.Int16  dmCopies                  {get { return GetInt16(86);}					set{SetInt16(86, value);}}
		public  System.Int16  dmDefaultSource           {get { return GetInt16(88);}					set{SetInt16(88, value);}}
		public  System.Int16  dmPrintQuality            {get { return GetInt16(90);}					set{SetInt16(90, value);}}
		public  System.Int16  dmColor                   {get { return GetInt16(92);}					set{SetInt16(92, value);}}
		public  System.Int16  dmDuplex                  {get { return GetInt16(94);}					set{SetInt16(94, value);}}
		public  System.Int16  dmYResolution             {get { return GetInt16(96);}					set{SetInt16(96, value);}}
		public  System.Int16  dmTTOption                {get { return GetInt16(98);}					set{SetInt16(98, value);}}
		public  System.Int16  dmCollate                 {get { return GetInt16(100);}					set{SetInt16(100, value);}}
		public  System.String dmFormName                {get { return GetStringUni(102,64);}			set{SetStringUni(value, 102, 64);}}
		public  System.UInt16 dmLogPixels               {get { return GetUInt16(166);}					set{SetUInt16(166, value);}}
		public  System.UInt32 dmBitsPerPel              {get { return GetUInt32(168);}					set{SetUInt32(168, value);}}
		public  System.UInt32 dmPelsWidth               {get { return GetUInt32(172);}					set{SetUInt32(172, value);}}
		public  System.UInt32 dmPelsHeight              {get { return GetUInt32(176);}					set{SetUInt32(176, value);}}
		public  System.UInt32 dmDisplayFlags            {get { return GetUInt32(180);}					set{SetUInt32(180, value);}}
		public  System.UInt32 dmDisplayFrequency        {get { return GetUInt32(184);}					set{SetUInt32(184, value);}}
		public  DisplayModeOrient dmDisplayOrientation	{get { return (DisplayModeOrient)GetUInt32(188);}set{SetUInt32(188, (uint)value);}}
	}

	public class CScreenRotate
	{
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		internal static extern CDSRet ChangeDisplaySettingsEx(string lpszDeviceName, byte[] lpDevMode, System.IntPtr hwnd, CDSFlags dwflags, System.IntPtr lParam);

		/// <summary>
		/// Returns the name of the CDSRet value from the call. Only 0, 90, 180 and 270 set an
		/// orientation; any other degree leaves offset 188 as construction left it, while dmFields
		/// still marks the orientation field.
		/// </summary>
		public static string ChangeMode(int degree)
		{
			devicemodeW dm = new devicemodeW();
			dm.dmFields = DM_Fields.DM_DISPLAYORIENTATION;
			if (degree == 0)
			{
				dm.dmDisplayOrientation = DisplayModeOrient.DMDO_0;
			}
			else if (degree == 90)
			{
				dm.dmDisplayOrientation = DisplayModeOrient.DMDO_90;
			}
			else if (degree == 180)
			{
				dm.dmDisplayOrientation = DisplayModeOrient.DMDO_180;
			}
			else if (degree == 270)
			{
				dm.dmDisplayOrientation = DisplayModeOrient.DMDO_270;
			}
			
			
			// A null device name addresses the default display, and no window, flags or extra
			// parameter are passed.
			CDSRet cds = ChangeDisplaySettingsEx(null, dm.Data, System.IntPtr.Zero, (CDSFlags)0, System.IntPtr.Zero);
            return cds.ToString();		
		}
		/// <summary>
		/// Rotates the current angle by the difference between the two angles, wrapped into
		/// 0..359. For example, current 270 and target 90 give -180, so 270 is turned by 180 and
		/// ChangeMode gets the absolute angle 90.
		/// </summary>
		public static void ChangeModeByNorm(int CurrentOrient, int OrderToOrient)
		{
            // Both branches reduce to the target plus 0 or 360, taken modulo 360, so the current
            // angle only picks the branch. Current 90 and target 450 give difference 360 and
            // (90+360)%360 = 90. A target below -360 leaves a negative remainder that matches none
            // of ChangeMode's cases.
            int nDifference = OrderToOrient - CurrentOrient;
            if (nDifference >= 0)
            {
                ChangeMode((CurrentOrient + nDifference) % 360);
            }
            else
            {
                ChangeMode((CurrentOrient + 360 + nDifference) % 360);
            }          
        }
	}
}
