/*
 * Stores one price sample with a time and volume; float.MinValue in each price field marks a price
 * not yet set, and nVolume starts at 0.
 */
using System;

namespace BrameRo
{
    /// <summary>
    /// Собранные данные одного образца
    /// </summary>
    public class CCandle
    {
        public DateTime dtDateTime;
        public Single fOpen;
        public Single fClose;
        public Single fHigh;
        public Single fLow;
        public Int32 nVolume;
        public CCandle()
        {
            fOpen = float.MinValue;
            fClose = float.MinValue;
            fHigh = float.MinValue;
            fLow = float.MinValue;
        }
    }
}
