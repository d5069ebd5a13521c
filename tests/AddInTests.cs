/*
 * Checks the add-in's start and unload inside the Host, and CreateExcelDoc's output, by reading
 * what they print.
 */
using System;
using MicroStation;
using Xunit;

namespace DalveRia.Tests
{
    public class AddInTests
    {
        [Fact]
        public void StartRefusesTheLicenceReadsTheCredentialsAndWarnsOfTheMissingToken()
        {
            // Start sets the credential variables and clears KF_TOKEN, which is why the
            // missing-token error is expected.
            InHost.Start(out string printed);

            Assert.Contains("Error: License is not valid for Ejendomsinformation", printed);
            Assert.False(AddIn.LicenseIsValid);
            Assert.Equal(new[] { "df-bruger", "df-kode", "ois-bruger", "ois-kode" }, new[] { AddIn.DFUsername, AddIn.DFPassword, AddIn.Username, AddIn.Password });
            Assert.Contains("Error: Token til kortforsyningen er ikke sat", printed);
        }

        [Fact]
        public void UnloadLogsTheStopEvent()
        {
            Host host = InHost.Start(out _);

            // "exit" runs OnUnloaded, which must log the licence Stop event.
            Assert.Contains("licence: Stop event", host.Typed("exit"));
        }

        [Fact]
        public void CreateExcelDocPutsTextInTheSheetItMade()
        {
            CreateExcelDoc doc = new CreateExcelDoc();
            doc.AddText(1, 1, "Matrikelnr");
            doc.AddText(2, 1, "12a");
            doc.AddText(1, 2, "Ejerlav");
            doc.AutoFit("A");

            // AddText takes the row first: "12a" is placed under "Matrikelnr". The first column
            // pads to "Matrikelnr"'s ten characters, and the empty second cell of row 2 leaves
            // that line ending in the separator.
            string printed = InHost.Printed(() => doc.Visible = true);

            Assert.Equal(new[] { "Matrikelnr | Ejerlav", "12a        | " }, printed.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
