/*
 * Updates a chart from ChartData in two stages that must run in order: Update clears the first
 * worksheet of the chart's embedded workbook and lets the subclass write rows into it, closes that
 * workbook, then hands the first T element of the chart XML and the sheet's name to the subclass.
 * The static helpers build the pieces subclasses need for both stages: column letters, cells,
 * series titles, and string and number caches whose formulas point back at that sheet.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.IO;
using System.Linq;
using Formula = DocumentFormat.OpenXml.Drawing.Charts.Formula;
using Values = DocumentFormat.OpenXml.Drawing.Charts.Values;

namespace WordDocumentGenerator.Library
{
    // Fills a chart of type T: first its embedded workbook, then the chart XML
    public abstract class ChartEx<T> where T : OpenXmlCompositeElement
    {
        /// <summary>
        /// Holds both the embedded workbook and the ChartSpace XML that Update edits.
        /// </summary>
        private ChartPart chartPart;

        protected ChartEx(ChartPart chartPart)
        {
            this.chartPart = chartPart;
        }

        protected abstract ChartData GetChartData();

        protected abstract void UpdateEmbeddedObject(SheetData sheetData,
                                            SharedStringTablePart sharedStringTablePart);

        protected abstract void UpdateChart(OpenXmlCompositeElement chart, string sheetName);

        public void Update()
        {
            ChartData chartData = GetChartData();
            // Returning before anything is opened leaves both the workbook and the chart XML
            // exactly as they were; a null result does the same.
            if (chartData == null || chartData.Count == 0)
            {
                return;
            }

            string sheetName;
            // The workbook must be closed before the chart is touched, so this block ends before
            // UpdateChart runs.
            using (Stream stream = chartPart.EmbeddedPackagePart.GetStream())
            using (SpreadsheetDocument workbook = SpreadsheetDocument.Open(stream, true))
            {
                WorkbookPart workbookPart = workbook.WorkbookPart;
                // Only the first sheet in workbook order is filled, and its name prefixes every
                // formula written into the chart.
                Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().First();
                sheetName = sheet.Name;
                SheetData sheetData = ((WorksheetPart)workbookPart.GetPartById(sheet.Id))
                                        .Worksheet.GetFirstChild<SheetData>();
                // With every row removed, InsertText can append rows in ascending order without
                // sorting.
                sheetData.RemoveAllChildren<Row>();
                UpdateEmbeddedObject(sheetData, workbookPart.SharedStringTablePart);
            }

            // When the chart has no element of type T, UpdateChart receives null.
            UpdateChart(chartPart.ChartSpace.Descendants<T>().FirstOrDefault(), sheetName);
        }

        // 0 is A, 25 is Z, 26 is AA
        protected static string GetExcelColumnName(int columnIndex)
        {
            // Bijective base 26. Example: index 27 gives i = 28, so (27 % 26) = 1 adds B and i
            // becomes 1; then 0 adds A and i becomes 0, giving AB.
            string name = "";
            for (int i = columnIndex + 1; i > 0; i = (i - 1) / 26)
            {
                name = (char)('A' + (i - 1) % 26) + name;
            }
            return name;
        }

        // rowIndex 0 is the sheet's first row. Callers write column by column into a sheet without
        // rows, so appending keeps rows and cells in order.
        protected static void InsertText(SheetData sheetData, SharedStringTablePart sharedStringTablePart,
                                            string column, int rowIndex, string text, CellValues cellType)
        {
            // Sheet rows are numbered from 1.
            uint rowNumber = (uint)rowIndex + 1;
            Row row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowNumber)
                        ?? sheetData.AppendChild(new Row { RowIndex = rowNumber });
            // Cells are appended at the end of the row, so their order is the order of the calls.
            // The text is stored as given, and cellType decides how it is read.
            row.Append(new Cell { CellReference = column + rowNumber, CellValue = new CellValue(text), DataType = cellType });
        }

        protected static void UpdateSeriesText(string sheetName, OpenXmlCompositeElement series,
                                                string column, int rowIndex, string text)
        {
            // Unlike InsertText, rowIndex here is already the 1-based sheet row. For example,
            // column B with row 1 gives Sheet1!$B$1.
            StringReference reference = GetStringReference(sheetName + "!$" + column + "$" + rowIndex, 1);
            AddStringPoint(reference.StringCache, 0, text);
            // Removing the old title first keeps a single SeriesText in the series.
            series.RemoveAllChildren<SeriesText>();
            series.AddChild(new SeriesText(reference));
        }

        protected static StringReference GetStringReference(string formula, int pointCount)
        {
            // The point count is fixed here, and AddStringPoint does not change it, so callers
            // must pass the number of points they will add.
            return new StringReference(new Formula(formula),
                                        new StringCache(new PointCount { Val = (uint)pointCount }));
        }

        protected static void AddStringPoint(StringCache stringCache, int index, string text)
        {
            stringCache.Append(new StringPoint(new NumericValue(text)) { Index = (uint)index });
        }

        protected static NumberReference CreateNumberReference(Values values, string formula)
        {
            // Replacing any earlier reference leaves the values element with one NumberReference.
            values.RemoveAllChildren<NumberReference>();
            return values.AppendChild(new NumberReference(new Formula(formula)));
        }

        protected static void SetNumberingCache(NumberReference numberReference,
                                                out NumberingCache numberingCache, out PointCount pointCount)
        {
            // The count starts at 0, and AddNumericPoint raises it with every point, so it always
            // matches the points appended. That is why both are handed back.
            pointCount = new PointCount { Val = 0 };
            numberingCache = numberReference.AppendChild(new NumberingCache(new FormatCode("General"), pointCount));
        }

        protected static void AddNumericPoint(NumberingCache numberingCache, PointCount pointCount,
                                                int index, string text)
        {
            numberingCache.Append(new NumericPoint(new NumericValue(text)) { Index = (uint)index });
            pointCount.Val++;
        }
    }
}
