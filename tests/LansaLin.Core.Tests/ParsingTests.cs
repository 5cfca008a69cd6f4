/*
 * Runs FormalizeManager over the seed-built cache to check how protocol text turns into events. A
 * protocol with only a name is resolved by that name, negated findings are dropped, and findings
 * that belong to other protocols are skipped. Clarifications and numeric values are attached to
 * the event they follow. TryFormalizeElement runs on the same input to check the value and unit
 * read out of the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLin.Base.Enums;
using LansaLin.Base.Models.Api.Request.Shared;
using Xunit;

namespace LansaLin.Core.Tests
{
    /// <summary>
    /// Parsing as the identification of FormalizeManager, over the cache built from the seed.
    /// </summary>
    public class ParsingTests
    {
        private readonly Services _s = TestServices.NewServices();

        [Fact]
        public void TryFormalizeProtocols_ProtocolByName_GivesTheEventsOfItsText()
        {
            var protocols = new List<Protocol>
            {
                new Protocol { Name = "Осмотр терапевта", Text = "Жалобы на кашель в груди. Температура тела 38,5 °C. Головная боль не беспокоит. Насморк." }
            };

            Assert.True(_s.FormalizeManager.TryFormalizeProtocols(protocols, RecordStatus.None, 1, DateTime.Now, null, null, null, out var result, out _));

            var protocol = Assert.Single(result);
            // The name "Осмотр терапевта" alone resolves to protocol 20081.
            Assert.Equal(20081ul, protocol.LibId);
            // головная боль is denied by "не"; насморк is an event of another protocol.
            Assert.Equal(new ulong[] { 10025, 10044 }, protocol.Events.Select(x => x.LibId));
            // "в груди" becomes clarification 10006 on the cough event rather than an event of its
            // own.
            Assert.Equal(10006ul, Assert.Single(protocol.Events[0].Clarifications).LibId);

            Assert.True(_s.FormalizeManager.TryFormalizeElement(protocols, RecordStatus.None, 1, DateTime.Now, null, null, null, out var elements, out _, out _));

            // The temperature element carries "38,5" as 38.5 in unit 1, named градус Цельсия.
            var value = Assert.Single(elements.Single(x => x.EndId == "10044").SatelliteData.Values);
            Assert.Equal((38.5, 1L, "градус Цельсия"), (value.Value, value.UnitId, value.UnitName));

            // Two findings of one sentence keep their own events.
            protocols[0].Text = "Кашель беспокоит по утрам, головная боль.";
            Assert.True(_s.FormalizeManager.TryFormalizeProtocols(protocols, RecordStatus.None, 1, DateTime.Now, null, null, null, out result, out _));
            // 30025 is головная боль, kept here because nothing in this text negates it.
            Assert.Equal(new ulong[] { 10025, 30025 }, Assert.Single(result).Events.Select(x => x.LibId));
        }

        [Fact]
        public void TryFormalizeProtocols_ProtocolWithANamedEvent_ParsedEventsFollowIt()
        {
            var protocols = new List<Protocol>
            {
                new Protocol { Name = "Осмотр терапевта", Text = "Жалобы на кашель." },
                new Protocol { LibId = 20081, Text = "Температура тела 37 °C.", Events = new List<Event> { new Event { Name = "кашель" } } }
            };

            // The second protocol already names кашель as an event, so its parsed temperature is
            // added after it. The first protocol, resolved by name, keeps only its own parsed
            // cough.
            Assert.True(_s.FormalizeManager.TryFormalizeProtocols(protocols, RecordStatus.None, 1, DateTime.Now, null, null, null, out var result, out _));

            Assert.Equal(new ulong[] { 10025 }, result.Single(x => x.Name != null).Events.Select(x => x.LibId));
            Assert.Equal(new ulong[] { 10025, 10044 }, result.Single(x => x.Name == null).Events.Select(x => x.LibId));
        }
    }
}
