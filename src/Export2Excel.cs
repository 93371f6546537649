using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.SS.UserModel;

namespace BX_Export2Excel_ns
{
    public class Export2ExcelClass
    {
        /// <summary>
        /// The rows of the last sheet read, each a list of its cell texts.
        /// </summary>
        public List<List<string>> listlist_readRes = new List<List<string>>();

        /// <summary>
        /// Reads the first sheet of an .xls or .xlsx file into listlist_readRes. A missing row
        /// becomes an empty list and a missing cell an empty text.
        /// </summary>
        public void readExcel(string fileName)
        {
            listlist_readRes = new List<List<string>>();
            using (FileStream fs = File.OpenRead(fileName))
            {
                ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                DataFormatter formatter = new DataFormatter(CultureInfo.InvariantCulture);
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    List<string> listRow = new List<string>();
                    IRow row = sheet.GetRow(i);
                    for (int j = 0; row != null && j < row.LastCellNum; j++)
                    {
                        listRow.Add(formatter.FormatCellValue(row.GetCell(j)));
                    }
                    listlist_readRes.Add(listRow);
                }
            }
        }
    }
}
