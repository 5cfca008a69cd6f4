/*
 * An immutable element of a protocol creation pattern: a name, the parent ids, an element type and
 * the values it allows. Elements are held in dictionaries keyed by string, so an element carries
 * no id of its own.
 */
using System.Collections.Generic;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Front.CreationPattern.Satellite;

namespace LansaLin.Base.Models.Front.CreationPattern
{
    /// <summary>
    /// Элемент шаблона создания протокола
    /// </summary>
    public class CreationElement
    {
        public string Name { get; }
        /// <summary>
        /// LongID родителей строками
        /// </summary>
        public List<string> Parents { get; }
        public CreationElementType Type { get; }
        public ContainerCreation SatelliteData { get; }

        public CreationElement(string name, List<string> parents, CreationElementType type, ContainerCreation satelliteData)
        {
            Name = name;
            Parents = parents;
            Type = type;
            SatelliteData = satelliteData;
        }
    }
}
