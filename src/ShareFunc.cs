/*
 * Parameter holds one value for SqlExecute to bind, and DBConvert turns loosely typed input into
 * ints and ROC years into dates.
 */
using System;
using System.Data;

namespace ShareFunc
{
    //SQL 參數：名稱、型別、值
    public class Parameter
    {
        public string Name;
        public DbType Type;
        public object Value;

        public Parameter(string name, DbType type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }
    }

    //資料轉換
    public static class DBConvert
    {
        //轉整數，null 或非整數時回傳預設值
        public static int ToInt(object value, int defaultValue)
        {
            int result;
            // Parses ToString(), so 12 and "12" both give 12, while "1.5" or "" give defaultValue.
            return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        //民國年的元旦，例 113 → 2024/01/01
        public static DateTime ToNewYearDay(object year)
        {
            // A year that cannot be parsed counts as 0, so the result is 1911/01/01.
            return new DateTime(ToInt(year, 0) + 1911, 1, 1);
        }
    }
}
