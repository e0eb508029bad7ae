/*
 * xUnit tests that run LineChartEx against an in-memory copy of the LineChart.docx template. xUnit
 * builds a new instance for each test, so each test gets a fresh copy. They check that three
 * columns fill the workbook and both series' caches with schema-valid XML, that empty data changes
 * nothing, that a chart without a line chart keeps its XML, and that more data series than chart
 * series throws.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Validation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WordDocumentGenerator.Library;
using Xunit;
using Formula = DocumentFormat.OpenXml.Drawing.Charts.Formula;
using Values = DocumentFormat.OpenXml.Drawing.Charts.Values;

public class LineChartExTests
{
    readonly WordprocessingDocument document;
    readonly ChartPart chartPart;

    // A writable copy of the template, whose line chart has 2 series over 4 quarters
    public LineChartExTests()
    {
        // A MemoryStream can grow when the document is saved back, and it leaves the template on
        // disk untouched.
        Stream stream = new MemoryStream();
        stream.Write(File.ReadAllBytes("LineChart.docx"));
        document = WordprocessingDocument.Open(stream, true);
        chartPart = document.MainDocumentPart.ChartParts.First();
    }

    /// <summary>
    /// Returns Month plus columns − 1 series, where series i holds i1, i2.5 and i3. For example,
    /// Data(3) gives S1 = 11, 12.5, 13 and S2 = 21, 22.5, 23.
    /// </summary>
    static LineChartData Data(int columns)
    {
        LineChartData data = new LineChartData();
        data.columnNameToSeries.Add("Month", new List<string> { "Jan", "Feb", "Mar" });
        for (int i = 1; i < columns; i++)
        {
            data.columnNameToSeries.Add("S" + i, new List<string> { i + "1", i + "2.5", i + "3" });
        }
        return data;
    }

    // Formula, point count and points of a c:cat or c:val
    static string Cache(OpenXmlElement data) =>
        data.Descendants<Formula>().Single().Text + " " + data.Descendants<PointCount>().Single().Val + ": "
        + string.Join(" ", data.Descendants<NumericValue>().Select(v => v.Text));

    /// <summary>
    /// A changed stream length shows that the embedded workbook was rewritten.
    /// </summary>
    long WorkbookLength()
    {
        using Stream stream = chartPart.EmbeddedPackagePart.GetStream();
        return stream.Length;
    }

    [Fact]
    public void UpdateWritesDataIntoWorkbookAndChartCaches()
    {
        new LineChartEx(chartPart, Data(3)).Update();

        Assert.Empty(new OpenXmlValidator().Validate(document));
        LineChartSeries[] series = chartPart.ChartSpace.Descendants<LineChartSeries>().ToArray();
        for (int i = 0; i < 2; i++)
        {
            // Column A holds the categories, so series 0 reads column B and series 1 reads column
            // C.
            string column = "BC"[i].ToString();
            // Data starts at row 2 because row 1 holds the column names.
            Assert.Equal("Sheet1!$A$2:$A$4 3: Jan Feb Mar", Cache(series[i].Elements<CategoryAxisData>().Single()));
            Assert.Equal($"Sheet1!${column}$2:${column}$4 3: {i + 1}1 {i + 1}2.5 {i + 1}3", Cache(series[i].Elements<Values>().Single()));
        }

        using SpreadsheetDocument workbook = SpreadsheetDocument.Open(chartPart.EmbeddedPackagePart.GetStream(), false);
        // Each row is listed as "index: reference type value". Headers and months are typed str
        // and the series numbers n.
        Assert.Equal("1: A1 str Month, B1 str S1, C1 str S2; 2: A2 str Jan, B2 n 11, C2 n 21; "
                        + "3: A3 str Feb, B3 n 12.5, C3 n 22.5; 4: A4 str Mar, B4 n 13, C4 n 23",
                    string.Join("; ", workbook.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>()
                        .Select(r => r.RowIndex + ": " + string.Join(", ", r.Elements<Cell>()
                            .Select(c => $"{c.CellReference} {c.DataType.InnerText} {c.CellValue.Text}")))));
    }

    [Fact]
    public void EmptyDataLeavesChartPartAsItWas()
    {
        string chart = chartPart.ChartSpace.OuterXml;
        long workbookLength = WorkbookLength();

        new LineChartEx(chartPart, new LineChartData()).Update();

        Assert.Equal(chart, chartPart.ChartSpace.OuterXml);
        Assert.Equal(workbookLength, WorkbookLength());
    }

    [Fact]
    public void ChartWithoutLineChartKeepsItsXml()
    {
        // With the LineChart gone, UpdateChart is given null, and the chart XML is expected to
        // stay the same.
        chartPart.ChartSpace.Descendants<LineChart>().Single().Remove();
        string chart = chartPart.ChartSpace.OuterXml;

        new LineChartEx(chartPart, Data(3)).Update();

        Assert.Equal(chart, chartPart.ChartSpace.OuterXml);
    }

    [Fact]
    public void MoreColumnsThanSeriesThrows()
    {
        // Data(4) has three series, but the template's chart has only two.
        Assert.Throws<ArgumentOutOfRangeException>(() => new LineChartEx(chartPart, Data(4)).Update());
    }
}
