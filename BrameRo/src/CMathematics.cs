using System.Collections;
using System.Collections.Generic;
using BrameRo.LogicMehanic;

namespace BrameRo
{
    // -----------------------------------------
    /// <summary>
    /// Класс математических расчетов
    /// </summary>
    static class CMathematics
    {
        #region Расчет стандартной формулы MA
        // ------------------------------------
        /// <summary>
        /// Выполняет расчет МА с заданной формулой
        /// </summary>
        /// <param name="Values">список с цифровыми значениями</param>
        /// <param name="mType">формула</param>
        /// <param name="Level">величина усреднения</param>
        /// <param name="Start">начальная позиция расчета</param>
        /// <param name="End">конечная позиция расчета</param>
        /// <returns></returns>

        public static List<float> CalculateMA(ArrayList Values, MA_TYPE mType, int Level, int Start, int End)
        {
            //Преобразуем просто в лист
            List<float> cValues = CConverter.ArrayListToList(Values, Start, End);

            //Запустим обычный расчет
            return CMathematics.CalculateMA(cValues, mType, Level, 0, cValues.Count - 1);
        }
        // ------------------------------------
        /// <summary>
        /// Выполняет расчет МА с заданной формулой
        /// </summary>
        /// <param name="Values">список с цифровыми значениями</param>
        /// <param name="mType">формула</param>
        /// <param name="Level">величина усреднения</param>
        /// <returns></returns>
        public static List<float> CalculateMA(ArrayList Values, MA_TYPE mType, int Level)
        {
            // Covers the whole list, indexes 0 to Count-1.
            return CMathematics.CalculateMA(Values, mType, Level, 0, Values.Count - 1);
        }
        // ------------------------------------
        /// <summary>
        /// Выполняет расчет МА с заданной формулой
        /// </summary>
        /// <param name="Values">список с цифровыми значениями</param>
        /// <param name="mType">формула</param>
        /// <param name="Level">величина усреднения</param>
        /// <param name="Start">начальная позиция расчета</param>
        /// <param name="End">конечная позиция расчета</param>
        /// <returns></returns>
        public static List<float> CalculateMA(List<float> Values, MA_TYPE mType, int Level, int Start, int End)
        {
            // An MA_TYPE not listed here yields an empty list.
            List<float> Result = new List<float>();

            switch (mType)
            {
                case MA_TYPE.SIMPLE:
                    Result = CMathematics.SMA(Values, Level, Start, End);
                    break;

                case MA_TYPE.EXPONENTIAL:
                    Result = CMathematics.EMA(Values, Level, Start, End);
                    break;

                case MA_TYPE.WEIGHTED:
                    Result = CMathematics.WMA(Values, Level, Start, End);
                    break;

            }




            return Result;
        }
        // ------------------------------------
        /// <summary>
        /// Выполняет расчет МА с заданной формулой
        /// </summary>
        /// <param name="Values">список со значениями свечек</param>
        /// <param name="nField">Поле в информации (например, цена закрытия)</param>
        /// <param name="Result">Результирующий список</param>
        /// <param name="mType">Формула</param>
        /// <param name="Level">Величина усреднения</param>
        /// <param name="Start">начальная позиция расчета</param>
        /// <param name="End">конечная позиция расчета</param>
        public static void CalculateMA(ArrayList Values, SOURCE_FIELD nField, out ArrayList Result,
                                        MA_TYPE mType, int Level, int Start, int End)
        {
            Result = CalculateMA(Values, nField, mType, Level, Start, End);
        }
        // ------------------------------------
        /// <summary>
        /// Выполняет расчет МА с заданной формулой
        /// </summary>
        /// <param name="Values">список со значениями свечек</param>
        /// <param name="nField">Поле в информации (например, цена закрытия)</param>
        /// <param name="mType">Формула</param>
        /// <param name="Level">Величина усреднения</param>
        /// <param name="Start">начальная позиция расчета</param>
        /// <param name="End">конечная позиция расчета</param>
        /// <returns></returns>
        public static ArrayList CalculateMA(ArrayList Values, SOURCE_FIELD nField, MA_TYPE mType,
                                            int Level, int Start, int End)
        {
            List<float> realValues = new List<float>();

            // Takes only the chosen candle field from Start to End, so the result indexes start at
            // 0, not at Start.
            realValues = CConverter.ArrayListToList(Values, nField, Start, End);


            //Запустим обычный расчет
            List<float> tmpResult = CMathematics.CalculateMA(realValues, mType, Level, 0, realValues.Count - 1);

            //Преобразование результата обратно в свечки            
            return CConverter.ListToArrayList(tmpResult);

        }
        // ------------------------------------
        /// <summary>
        /// Рассчитывает простую скользящую среднюю
        /// </summary>
        /// <param name="Values">Значения ввода для расчета СМА</param>
        /// <param name="Level">Период расчета</param>
        /// <param name="Start">Начальная позиция по списку для расчета</param>
        /// <param name="End">Конечная позиция по списку для расчета</param>
        /// <returns></returns>
        public static List<float> SMA(List<float> Values, int Level, int Start, int End)
        {
            List<float> Result = new List<float>();
            if (Values == null) return Result;

            //Удаление пустых значений
            for (int k = 0; Values.Count > k && Values[k] == float.MinValue; k++)
            {
                Result.Add(float.MinValue);
                Start++;
            }

            //Пустые значения в расчетах на начало bars+1
            for (int i = Start; i < Start + Level - 1; i++)
                Result.Add(float.MinValue);


            for (int i = Start + (Level - 1); i <= End; i++)
            {
                if (Values[i] != float.MinValue)
                   Result.Add((float)(CMathematics.SumOfArray(Values, (i - Level + 1), i) / Level));
                else
                    Result.Add(float.MinValue);
            }

            return Result;
        }
        // ------------------------------------
        public static List<float> SMA(List<float> Values, int Level)
        {
            return SMA(Values, Level, 0, Values.Count - 1);
        }
        // ------------------------------------
        /// <summary>
        /// Вычисляет стоимость заданного списка значений цен
        /// </summary>
        /// <param name="Values">цены</param>
        /// <param name="Start">начальная позиция расчета</param>
        /// <param name="End">конечная позиция расчета</param>
        /// <returns>Значение стоимости, рассчитанное для заданного кол-ва цен</returns>
        public static double SumOfArray(List<float> Values, int Start, int End)
        {
            double value = 0;
            for (int i = Start; i <= End; i++)
            {
                // float.MinValue entries are treated as gaps and add nothing.
                if (Values[i] != float.MinValue)
                    value += Values[i];
            }
            return value;
        }
        // ------------------------------------
        /// <summary>
        /// Вычисляет стоимость заданного списка значений цен
        /// </summary>
        /// <param name="Values">цены</param>
        /// <param name="Start">начальная позиция расчета</param>
        /// <param name="End">конечная позиция расчета</param>
        /// <returns>Значение стоимости, рассчитанное для заданного кол-ва цен</returns>
        public static double SumOfArray(ArrayList Values, int Start, int End)
        {
            double value = 0;
            for (int i = Start; i <= End; i++)
            {
                if ((float)Values[i] != float.MinValue)
                    value += ((float)Values[i]);
            }
            return value;
        }
        // ------------------------------------
        /// <summary>
        /// Вычисляет стоимость заданного списка значений цен
        /// </summary>
        /// <param name="Values">цены</param>
        /// <param name="Start">начальная позиция расчета</param>
        /// <param name="End">конечная позиция расчета</param>
        /// <returns>Значение стоимости, рассчитанное для заданного кол-ва цен</returns>
        public static double SumOfArray(ArrayList Values, SOURCE_FIELD nField, int Start, int End)
        {
            double value = 0;
            for (int i = Start; i <= End; i++)
            {
                // Volume is summed with prices in the same double total; a field not listed adds
                // nothing.
                switch (nField)
                {
                    case SOURCE_FIELD.CLOSE:
                        value += ((CCandle)Values[i]).fClose;
                        break;
                    case SOURCE_FIELD.HIGH:
                        value += ((CCandle)Values[i]).fHigh;
                        break;
                    case SOURCE_FIELD.LOW:
                        value += ((CCandle)Values[i]).fLow;
                        break;
                    case SOURCE_FIELD.OPEN:
                        value += ((CCandle)Values[i]).fOpen;
                        break;
                    case SOURCE_FIELD.VOLUME:
                        value += ((CCandle)Values[i]).nVolume;
                        break;
                }
            }
            return value;
        }
        // ------------------------------------
        public static double SumOfArray(List<float> Values)
        {
            return SumOfArray(Values, 0, Values.Count - 1);
        }
        // -----------------------------------------
        public static List<float> EMA(List<float> Values, int Level, int Start, int End)
        {
            List<float> Result = new List<float>();
            if (Values == null) return Result;

            //Удаление пустых значений
            for (int k = 0; Values.Count > k && Values[k] == float.MinValue; k++)
            {
                Result.Add(float.MinValue);
                Start++;
            }

            float TmpSum = 0;
            // The first Level values are summed and their output slots are left as float.MinValue;
            // fewer values than Level leave every slot empty.
            for (int i = Start; i < Start + Level && i < Values.Count; i++)
            {
                Result.Add(float.MinValue);
                TmpSum += Values[i];
            }


            Start += Level;


            // Smoothing factor 2/(Level+1), e.g. Level 9 gives 0.2.
            float Multiplier = 2 / (Level + (float)1);

            // Returns early when the data holds no value beyond the warm-up window.
            if (Values.Count <= Start)
                return Result;

            // The last warm-up slot is seeded with the warm-up average TmpSum/Level, and the
            // recurrence starts from it; a gap before a value gets a float.MinValue slot and the
            // recurrence goes on from the last average (gaps at the end get no slot).
            float fLast = Result[Start - 1] = TmpSum / Level;
            for (int i = Start; i <= End; i++)
            {
                if (Values[i] != float.MinValue)
                {
                    while (Result.Count < i)
                        Result.Add(float.MinValue);
                    Result.Add(fLast = fLast + Multiplier * (Values[i] - fLast));
                }
            }

            return Result;
        }
        // ------------------------------------
        public static List<float> EMA(List<float> Values, int Level)
        {
            return EMA(Values, Level, 0, Values.Count - 1);
        }
        // ------------------------------------
        public static List<float> WMA(List<float> Values, int Level, int Start, int End)
        {
            List<float> Result = new List<float>();
            if (Values == null) return Result;

            //Удаление пустых значений
            for (int k = 0; Values.Count > k && Values[k] == float.MinValue; k++)
            {
                Result.Add(float.MinValue);
                Start++;
            }


            // Level-1 leading float.MinValue slots, matching SMA's warm-up.
            for (int i = 1; i < Level; i++)
            {
                Result.Add(float.MinValue);
                Start++;
            }

            //Приготовим занчения для скользящего среднего
            List<float> Weights = new List<float>();

            // Weights 1..Level, the newest bar weighted highest, e.g. Level 3 uses 1, 2, 3 with
            // sum 6.
            for (int i = 1; i <= Level; i++)
                Weights.Add(i);

            //Результат расчетов для взвешенного окна
            List<float> WeightedValues = new List<float>();


            for (int i = Start; i <= End; i++)
            {
                //Выполняем расчеты для каждой позиции
                for (int j = i - Level + 1; j <= i; j++)
                {
                    // Maps window position j to weight index 0..Level-1, so j == i takes the top
                    // weight.
                    WeightedValues.Add(Values[j] * Weights[j - i + Level - 1]);
                }

                if (Values[i] != float.MinValue)
                    Result.Add((float)(CMathematics.SumOfArray(WeightedValues) / CMathematics.SumOfArray(Weights)));
                else
                    Result.Add(float.MinValue);

                WeightedValues.Clear();
            }
            return Result;
        }
        // ------------------------------------
        public static List<float> WMA(List<float> Values, int Level)
        {
            return WMA(Values, Level, 0, Values.Count - 1);
        }
        // ------------------------------------
        /// <summary>
        /// Рассчитывает уровень последнего значения SMA
        /// </summary>
        /// <param name="MA_Values">Последнее значение МА</param>
        /// <param name="Level">Глубина расчета</param>
        /// <param name="NewValues">Новое значения по массиву</param>
        /// <returns></returns>
        public static float GetNewPointSMA(float MA_Values, int Level, float NewValues)
        {
            return 0;
        }
        // ------------------------------------
        /// <summary>
        /// Определяет минимальное значение в массиве чисел с плавающей точкой, с заданного по заданную позицию
        /// </summary>
        /// <param name="Values">Значения</param>
        /// <param name="Start">Начальная позиция</param>
        /// <param name="End">Конечная позиция</param>
        /// <returns>Минимальное значение</returns>
        public static float FindMin(ArrayList Values, int Start, int End)
        {
            // Start must be a valid index; a single-element range returns that element.
            float MinValue = (float)Values[Start];

            for (int i = Start + 1; i <= End; i++)
            {
                if (MinValue > (float)Values[i])
                    MinValue = (float)Values[i];
            }

            return MinValue;
        }
        // ------------------------------------
        /// <summary>
        /// Определяет максимальное значение в массиве чисел с плавающей точкой, с заданного по заданную позицию
        /// </summary>
        /// <param name="Values">Значения</param>
        /// <param name="Start">Начальная позиция</param>
        /// <param name="End">Конечная позиция</param>
        /// <returns>Максимальное значение</returns>
        public static float FindMax(ArrayList Values, int Start, int End)
        {
            float MaxValue = (float)Values[Start];

            for (int i = Start + 1; i <= End; i++)
            {
                if (MaxValue < (float)Values[i])
                    MaxValue = (float)Values[i];
            }

            return MaxValue;
        }
        #endregion

    }
    // -----------------------------------------
}
