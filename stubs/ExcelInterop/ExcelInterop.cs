// Stand-in for the Excel 2007 interop assembly (Microsoft.Office.Interop.Excel 12.0). The experiment
// log only loads it to learn that Excel is there, and then exports through the OfficeWrapper
// stand-in's ExcelExporter; no member of it is called, so it holds none.
[assembly: System.Reflection.AssemblyVersion("12.0.0.0")]
