/*
 * Exports a Revit document view through a RevitExporter built from the package path and database
 * manager, handing all other arguments straight to its Export call.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

using ExtractorToolkitInterop;
using Utility;

namespace RVT2LMV
{
    public class RevitExportUtils
    {
        public static void Export(Document doc, DbManager dbManager, ElementId viewId, string rvtInputPath, String packagePath, View3DInformation viewInformation, Int32 packSize, bool isUseSimpleMaterials, List<String> buildingshell)
        {
            // The using block disposes the exporter once Export returns or throws.
            using (RevitExporter revitExporter = new RevitExporter(packagePath, dbManager))
            {
                revitExporter.Export(doc, viewId, rvtInputPath, packagePath, viewInformation, packSize, isUseSimpleMaterials, buildingshell);
            }
        }
    }
}
