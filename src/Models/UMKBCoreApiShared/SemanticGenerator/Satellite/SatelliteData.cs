/*
 * Wraps a list of table cells. The parameterless constructor starts with an empty list, while the
 * JSON constructor keeps whatever list it is given, including null. The field is readonly, but the
 * list itself stays mutable.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator.Satellite
{
    public class SatelliteData
    {
        private readonly List<TableCell> tableData;
        public List<TableCell> TableData => tableData;
        [JsonConstructor]
        public SatelliteData(List<TableCell> tableData)
        {
            this.tableData = tableData;
        }

        public SatelliteData()
        {
            tableData = new List<TableCell>();
        }
    }
}
