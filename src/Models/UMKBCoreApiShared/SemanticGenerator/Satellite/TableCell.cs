/*
 * One cell of a satellite table, located by row and column index, holding two numbers, a value
 * kind and a concept.
 */
using LansaLin.Core.Models.UMKBCoreApiShared.Enums.SemanticGenerator.Satellite;
using UMKBCoreAPI.Interfaces;

namespace LansaLin.Core.Models.UMKBCoreApiShared.SemanticGenerator.Satellite
{
    public class TableCell
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }

        public double Value1 { get; set; }
        public double Value2 { get; set; }


        public TableRowValueType Type { get; set; }
        public ILibId Concept { get; set; }
    }
}
