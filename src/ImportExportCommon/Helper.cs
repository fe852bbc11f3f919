using NPOI.SS.UserModel;
using System;
using System.Globalization;

namespace GALREVAN.BaseService.ImportExportCommon
{
    public static class Helper
    {
        private const string DateFormat = "dd/MM/yyyy";

        /// <summary>
        /// The cell as text: "" for a missing or blank cell, numbers as plain digits, dates as
        /// dd/MM/yyyy and a formula as its cached value.
        /// </summary>
        public static string ConvertCellValueToString(ICell? cell)
        {
            if (cell == null)
            {
                return string.Empty;
            }
            var cellType = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (cellType)
            {
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(cell)
                        ? cell.DateCellValue!.Value.ToString(DateFormat, CultureInfo.InvariantCulture)
                        : cell.NumericCellValue.ToString("0.###############", CultureInfo.InvariantCulture);
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The date in text such as 31/01/2024, or null when the text is not one.
        /// </summary>
        public static DateTime? TryParseDateTime(string value)
        {
            return DateTime.TryParseExact(value, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date
                : null;
        }
    }
}
