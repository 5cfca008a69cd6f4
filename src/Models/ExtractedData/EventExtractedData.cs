/*
 * Collects per-event data in four dictionaries keyed by IParentKeyIV, one each for name, library
 * id, numeric value and container. Nothing links the maps, so a key may be present in some and
 * absent from others.
 */
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using LansaLin.Core.Interfaces.Common;
using System.Collections.Generic;

namespace LansaLin.Core.Models.ExtractedData;
public class EventExtractedData {
  public Dictionary<IParentKeyIV, string> EventNameMap { get; private set; }
  public Dictionary<IParentKeyIV, ulong> EventLibIdMap { get; private set; }
  public Dictionary<IParentKeyIV, double> EventValueMap { get; private set; }
  public Dictionary<IParentKeyIV, ContainerAdapter> EventDataMap { get; private set; }
  /// <summary>
  /// The setters are private, so callers fill these maps in place and cannot replace them. All four
  /// start empty.
  /// </summary>
  public EventExtractedData() {
    EventNameMap = new Dictionary<IParentKeyIV, string>();
    EventLibIdMap = new Dictionary<IParentKeyIV, ulong>();
    EventValueMap = new Dictionary<IParentKeyIV, double>();
    EventDataMap = new Dictionary<IParentKeyIV, ContainerAdapter>();
  }
}
