/*
 * Converts between untyped ArrayLists and List<float>, either by unboxing stored floats directly
 * or by pulling one price or volume field out of each CCandle element. The short overloads supply
 * the range 0 to Count-1 and forward to the index-range versions. Those read an inclusive
 * Start..End range, so an empty ArrayList gives End = -1 and an empty result.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace BrameRo.LogicMehanic
{
    static class CConverter
    {
        public static List<float> ArrayListToList(ArrayList Values, SOURCE_FIELD nField)   //Перегрузка
        {
            return ArrayListToList(Values, nField, 0, Values.Count - 1);
        }

        /// <summary>
        /// Each element must be a boxed float. A boxed int or double makes the cast throw
        /// InvalidCastException, and this overload does not catch it.
        /// </summary>
        public static List<float> ArrayListToList(ArrayList Values, int Start, int End)   //Перегрузка
        {
            List<float> list = new List<float>();
            for (int i = Start; i <= End; i++)
                list.Add((float)Values[i]);
            return list;
        }
        public static List<float> ArrayListToList(ArrayList Values)                       //Перегрузка
        {
            return ArrayListToList(Values, 0, Values.Count - 1);
        }

        /// <summary>
        /// Преобразуем ArrayList объектов, в List вещественных
        /// </summary>
        public static List<float> ArrayListToList(ArrayList Values, SOURCE_FIELD nField, int Start, int End)
        {
            List<float> Result = new List<float>();
            try
            {
                // A field value with no matching case leaves the result empty. Any failure, such
                // as an element that is not a CCandle or an index out of range, is logged, and the
                // items gathered so far are returned instead of an exception being thrown.
                switch (nField)
                {
                    case SOURCE_FIELD.CLOSE:
                        for (int i = Start; i <= End; i++) Result.Add(((CCandle)Values[i]).fClose);
                        break;
                    case SOURCE_FIELD.HIGH:
                        for (int i = Start; i <= End; i++) Result.Add(((CCandle)Values[i]).fHigh);
                        break;
                    case SOURCE_FIELD.LOW:
                        for (int i = Start; i <= End; i++) Result.Add(((CCandle)Values[i]).fLow);
                        break;
                    case SOURCE_FIELD.OPEN:
                        for (int i = Start; i <= End; i++) Result.Add(((CCandle)Values[i]).fOpen);
                        break;
                    case SOURCE_FIELD.VOLUME:
                        for (int i = Start; i <= End; i++) Result.Add(((CCandle)Values[i]).nVolume);
                        break;
                }
            }
            catch (Exception exc)
            {
                Program.Log("Ошибка конвертирования Массива обектов к листу объектов - " + exc.Message.ToString());
            }

            return Result;
        }


        public static ArrayList ListToArrayList(List<float> Values)
        {
            ArrayList _result = new ArrayList();

            // Boxes each float, giving the shape that the single-argument ArrayListToList overload
            // reads back.
            foreach (float item in Values)
            {
                _result.Add(item);
            }

            return _result;
        }

    }
}
