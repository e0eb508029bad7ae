/*
 * Copies the chart template from the program's output folder to the path given as the only
 * argument, overwriting any file there, then fills the copy's first chart with six months of sales
 * and cost figures. It returns 1 on wrong usage and 0 on success.
 */
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WordDocumentGenerator.Library;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- OUT.docx");
    return 1;
}

// The template is edited only in this copy, so the template itself stays unchanged between runs.
File.Copy(Path.Combine(AppContext.BaseDirectory, "LineChart.docx"), args[0], true);

LineChartData data = new LineChartData();
data.columnNameToSeries.Add("Month", new List<string> { "Jan", "Feb", "Mar", "Apr", "May", "Jun" });
data.columnNameToSeries.Add("Sales", new List<string> { "120", "128", "141", "139", "152", "160" });
data.columnNameToSeries.Add("Costs", new List<string> { "95", "99", "104", "110", "108", "115" });

using (WordprocessingDocument document = WordprocessingDocument.Open(args[0], true))
{
    // The first entry becomes the category labels and each later entry a series. Disposing the
    // document at the end of this block saves the edits.
    new LineChartEx(document.MainDocumentPart.ChartParts.First(), data).Update();
}

// Count is the length of the first entry's list, here 6.
Console.WriteLine($"Wrote Sales and Costs for {data.Count} months into the line chart of {args[0]}");
return 0;
