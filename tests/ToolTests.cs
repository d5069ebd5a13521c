/*
 * Drives the kote and vejnavn tools with key-ins and data clicks and checks the elements they
 * report. The cases cover two coordinate systems, a click outside the terrain, a missing licence,
 * an unstamped file, and a second click made before the first reply.
 */
using MicroStation;
using Xunit;

namespace DalveRia.Tests
{
    public class ToolTests
    {
        [Theory]
        [InlineData("EPSG:25832", "575125 6223220")]
        [InlineData("EPSG:4326", "10.20920932 56.1480882")]
        public void KotePutsTheInterpolatedTerrainHeightAtTheClick(string gcsKeyName, string point)
        {
            Host host = InHost.Start(out _, gcsKeyName);
            // Start always refuses the licence, so it is switched on by hand.
            AddIn.LicenseIsValid = true;

            string printed = host.Typed("DALVERIA KOTE", "data " + point);

            // Turns "575125 6223220" into " at (575125, 6223220)".
            string at = " at (" + point.Replace(" ", ", ") + ")";
            Assert.Contains("+ SharedCell kote" + at, printed);
            Assert.Contains("+ Text \"19.55\"" + at, printed);
        }

        [Fact]
        public void KotePlacesNothingOutsideTheTerrainModelAndNothingWithoutLicence()
        {
            Host host = InHost.Start(out _);
            AddIn.LicenseIsValid = true;
            host.Typed("dalveria kote");
            // A click outside the terrain model prints nothing, not even an error.
            Assert.Equal("", host.Typed("data 574000 6222000"));

            // Turning the licence off after the tool has started must block the next click. No "+
            // " element line may appear.
            AddIn.LicenseIsValid = false;
            string printed = host.Typed("data 575125 6223220");
            Assert.Contains("Error: License is not valid for kote værktøjet", printed);
            Assert.DoesNotContain("+ ", printed);
        }

        [Fact]
        public void VejnavnPutsTheNearestRoadsNameAtEachClick()
        {
            Host host = InHost.Start(out _);
            AddIn.LicenseIsValid = true;

            string printed = host.Typed("dalveria vejnavn", "data 575050 6223110", "data 575240 6223250");

            Assert.Contains("+ Text \"Skovvejen\" at (575050, 6223110)", printed);
            Assert.Contains("+ Text \"Bakkegade\" at (575240, 6223250)", printed);
        }

        [Theory]
        [InlineData("dalveria kote")]
        [InlineData("dalveria vejnavn")]
        public void ToolsTellThatTheFileIsNotStamped(string keyin)
        {
            // An empty key name leaves the file unstamped. The key-in reports this, and a later
            // click does nothing.
            Host host = InHost.Start(out _, "");
            AddIn.LicenseIsValid = true;

            Assert.Contains("Error: Filen er ikke stemplet med et koordinatsystem.", host.Typed(keyin));
            Assert.Equal("", host.Typed("data 575125 6223220"));
        }

        [Theory]
        [InlineData("dalveria kote")]
        [InlineData("dalveria vejnavn")]
        public void ToolsAnswerASecondClickMadeBeforeTheFirstReply(string keyin)
        {
            Host host = InHost.Start(out _);
            AddIn.LicenseIsValid = true;
            host.Typed(keyin);

            // Both clicks share one typed line, so the second runs before the Host drains the
            // first reply.
            string printed = host.Typed("data 575050 6223110; data 575240 6223250");

            Assert.Contains("\" at (575050, 6223110)", printed);
            Assert.Contains("\" at (575240, 6223250)", printed);
        }
    }
}
