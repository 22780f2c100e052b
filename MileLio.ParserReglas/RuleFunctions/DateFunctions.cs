using System;

namespace RuleFunctions
{
    /// <summary>
    /// Date functions that rules call as DateFunctions.Name(args).
    /// </summary>
    public class DateFunctions
    {
        public DateTime Hoy()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// 1 is Monday and 7 is Sunday.
        /// </summary>
        public int DiaSemana(DateTime d)
        {
            return d.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)d.DayOfWeek;
        }

        public int Dia(DateTime d)
        {
            return d.Day;
        }

        public int Mes(DateTime d)
        {
            return d.Month;
        }

        public int Anio(DateTime d)
        {
            return d.Year;
        }

        public int Hora(DateTime d)
        {
            return d.Hour;
        }
    }
}
