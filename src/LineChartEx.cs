/*
 * Fills a chart's embedded workbook and its cached series from a LineChartData whose
 * columnNameToSeries maps each column header to its list of values, with the first entry holding
 * the category labels. UpdateEmbeddedObject writes each entry as one sheet column, with the header
 * on top and its values below. UpdateChart then points each line series at its matching column and
 * refreshes that series' cached categories and values. Both methods walk the same collection in
 * the same order, so entry index i and sheet column i stay aligned.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Linq;
using Values = DocumentFormat.OpenXml.Drawing.Charts.Values;

namespace WordDocumentGenerator.Library
{
    public class LineChartEx : ChartEx<LineChart>
    {
        /// <summary>
        /// Supplied at construction and read by every override; GetChartData hands it to the base
        /// class.
        /// </summary>
        private LineChartData chartData;

        public LineChartEx(ChartPart chartPart, LineChartData chartData) : base(chartPart)
        {
            this.chartData = chartData;
        }

        protected override ChartData GetChartData()
        {
            return chartData;
        }

        protected override void UpdateEmbeddedObject(SheetData sheetData,
                                            SharedStringTablePart sharedStringTablePart)
        {

            // i counts the column being written, and GetExcelColumnName(i) turns it into that
            // column's letter.
            int i = 0;
            foreach (var item in chartData.columnNameToSeries.Keys)
            {
                InsertText(sheetData, sharedStringTablePart,
                            GetExcelColumnName(i),
                                0, item, CellValues.String);
                // Values go in the rows below the header. The first column is written as strings
                // because it holds the categories, and every later column is written as numbers.
                for (int j = 0; j < chartData.columnNameToSeries[item].Count; j++)
                {
                    InsertText(sheetData, sharedStringTablePart,
                                GetExcelColumnName(i),
                                    j + 1, chartData.columnNameToSeries[item][j].ToString(),
                                    i == 0 ? CellValues.String : CellValues.Number);
                }
                i++;
            }
        }

        protected override void UpdateChart(OpenXmlCompositeElement chart, string sheetName)
        {
            // True when a chart has been serialized already
            bool fromOriginalChart = true;

            // A null chart leaves the document's chart markup unchanged.
            if (chart != null)
            {
                // Clean all charts in case it's not from an original chart
                if (!fromOriginalChart)
                {
                    chart.RemoveAllChildren<LineChartSeries>();
                }

                // One line series for each data column after the category column
                for (int i = 1; i < chartData.columnNameToSeries.Count(); i++)
                {
                    string column = GetExcelColumnName(i); // Excel column (A, B, etc.)

                    LineChartSeries series;

                    if (!fromOriginalChart)
                    {
                        // Create a new line chart series
                        series = chart.AppendChild<LineChartSeries>(new LineChartSeries());
                       
                    }
                    else
                    {
                        // The series is taken by position from the existing chart, so the chart
                        // must already hold at least one series per data column; ElementAt throws
                        // when it does not.
                        series = chart.Descendants<LineChartSeries>().ElementAt(i - 1);
                    }

                    // The series name follows its column's header cell (row 1)
                    UpdateSeriesText(sheetName, series, column, 1,
                                        chartData.columnNameToSeries.Skip(i).FirstOrDefault().Key);

                    // Serialize categories (x asis)

                    CategoryAxisData lineCategoryAxisData =
                                        series.GetFirstChild<CategoryAxisData>()
                                        ?? series.AppendChild<CategoryAxisData>(new CategoryAxisData());
                    // Clearing both reference kinds stops earlier category references from piling
                    // up when the same chart is updated again.
                    lineCategoryAxisData.RemoveAllChildren<StringReference>();
                    lineCategoryAxisData.RemoveAllChildren<NumberReference>();

                    // With chartData.Count of 3 this builds the range "!$A$2:$A$4", rows 2 to 4
                    // under the header row, always in column A where the first entry was written.
                    StringReference categoryStringReference = GetStringReference(
                                                                sheetName
                                                                + "!$A$2:$A$"
                                                                + (chartData.Count + 1),
                                                                chartData.Count);
                    // Populate x axis with values from datasource
                    // (note first column contains category values)
                    foreach (var categoryValue in chartData.columnNameToSeries.First().Value)
                    {
                        // The next point index is the number of points already cached, so the
                        // labels get indices 0, 1, 2 in order.
                        AddStringPoint(
                        categoryStringReference.StringCache,
                        categoryStringReference.StringCache.Descendants<StringPoint>().Count(),
                        categoryValue);
                    }

                    // Set values (y asis)
                    lineCategoryAxisData.Append(categoryStringReference);
                    Values yVal = series.GetFirstChild<Values>() ?? series.AppendChild<Values>(new Values());

                    // For column B and a Count of 3, the value range reads "!$B$2:$B$4"; the new
                    // cache and its point count come back through the out parameters.
                    SetNumberingCache(CreateNumberReference(yVal,
                                                    sheetName + "!$" + column + "$2:$"
                                                                + column + "$" + (chartData.Count + 1)),
                                                        out NumberingCache cachedValues,
                                                        out PointCount numberOfPoints);

                    int k = 0;

                    // Populate it with the values of this column
                    foreach (var yvalue in chartData.columnNameToSeries.Skip(i).FirstOrDefault().Value)
                    {
                        // k gives each value its point index within the cache, matching the row
                        // order in the sheet.
                        AddNumericPoint(cachedValues, numberOfPoints, k, yvalue.ToString());
                        k++;
                    }

                }
            }

        }
    }
}
