/*
 * Groups protocol data in five dictionaries keyed by int: name, library id, text, container and
 * level. Each map is filled independently.
 */
using LansaLin.Base.Models.Api.Request.Shared.Satellite;
using System.Collections.Generic;

namespace LansaLin.Core.Models.ExtractedData;
public class ProtocolExtractedData {
  public Dictionary<int, string> ProtocolNameMap { get; private set; }
  public Dictionary<int, ulong> ProtocolLibIdMap { get; private set; }
  public Dictionary<int, string> ProtocolTextMap { get; private set; }
  public Dictionary<int, ProtocolContainerAdapter> ProtocolDataMap { get; private set; }
  public Dictionary<int, uint> ProtocolLevelMap { get; private set; }
  /// <summary>
  /// Every map is created here and cannot be replaced from outside. Callers only add or remove
  /// entries. Reading an absent key through the indexer throws, so use TryGetValue for keys that
  /// may be missing.
  /// </summary>
  public ProtocolExtractedData() {
    ProtocolNameMap = new Dictionary<int, string>();
    ProtocolLibIdMap = new Dictionary<int, ulong>();
    ProtocolTextMap = new Dictionary<int, string>();
    ProtocolDataMap = new Dictionary<int, ProtocolContainerAdapter>();
    ProtocolLevelMap = new Dictionary<int, uint>();
  }
}
