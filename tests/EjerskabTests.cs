/*
 * Builds Ejerskab objects from JSON features and checks how name, address, ownership type, share
 * and BFE number are derived for a person, a company and an owner known only through
 * ejeroplysninger.
 */
using DalveRia.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace DalveRia.Tests
{
    // Owner rules on features shaped like the answers of Datafordeler's ejerskab service.
    public class EjerskabTests
    {
        /// <summary>
        /// Only the owner fields and ejerforholdskode vary; BFE number 100123 and share 1 of 2 are
        /// fixed. The JSON uses single quotes, which Json.NET accepts, and the second constructor
        /// argument is null.
        /// </summary>
        static Ejerskab Owner(string owner, string ejerforholdskode)
        {
            // The host routes the owner's EBR address lookup to the replacement services.
            InHost.Start(out _);
            return new Ejerskab(JsonConvert.DeserializeObject("{'type':'Feature','properties':{'bestemtFastEjendomBFENr':100123,'status':'gældende',"
                + "'ejerforholdskode':'" + ejerforholdskode + "','faktiskEjerandel_taeller':1,'faktiskEjerandel_naevner':2," + owner + "}}"), null);
        }

        [Fact]
        public void PersonIsNamedFirstNameFirstWithTheCprAddress()
        {
            Ejerskab owner = Owner("'ejendeVirksomhed':null,'ejendePerson':{'Person':{'Navn':{'adresseringsnavn':'Jensen,Hans'},"
                + "'Standardadresse':'Skovvejen 3','CprAdresse':{'postnummer':'8000','postdistrikt':'Aarhus C'}}}", "10");

            // "Jensen,Hans" is split at the comma and turned around into "Hans Jensen".
            Assert.Equal("Hans Jensen", owner.Navn);
            // The person's address joins Standardadresse, then ", ", then the postal code and
            // district from CprAdresse.
            Assert.Equal("Skovvejen 3, 8000 Aarhus C", owner.EjerAdresse);
            Assert.Equal("Privatpersoner eller interessentskab.", owner.Ejerforhold);
            // The share is the numerator over the denominator, "1/2", and the BFE number comes
            // back as text.
            Assert.Equal("1/2", owner.Ejerandel);
            Assert.Equal("100123", owner.BFEnummer);
        }

        [Fact]
        public void CompanyIsNamedWithItsCvrAddress()
        {
            Ejerskab owner = Owner("'ejendeVirksomhed':{'attributes':{'navn':'Byg ApS','beliggenhedsadresse':{'CVRAdresse.vejnavn':'Bakkegade',"
                + "'CVRAdresse.husnummerFra':7,'CVRAdresse.postnummer':8000,'CVRAdresse.postdistrikt':'Aarhus C'}}},'ejendePerson':null", "30");

            Assert.Equal("Byg ApS", owner.Navn);
            // The company address joins vejnavn with husnummerFra, then ", ", then the postal code
            // and district: "Bakkegade 7, 8000 Aarhus C".
            Assert.Equal("Bakkegade 7, 8000 Aarhus C", owner.EjerAdresse);
            Assert.Equal("Aktieselskaber, anpartsselskaber eller andet selskab(undtagen interessentskab).", owner.Ejerforhold);
        }

        [Fact]
        public void OtherOwnerIsNamedByItsCurrentEjeroplysningerAndAnUnknownCodeGivesNoEjerforhold()
        {
            Ejerskab owner = Owner("'ejendeVirksomhed':null,'ejendePerson':null,'ejeroplysninger':{'features':["
                + "{'properties':{'status':'historisk','navn':'Tidligere ejer'}},{'properties':{'status':'gældende','navn':'Dødsbo efter Hans Jensen'}}]}", "15");

            // Of the ejeroplysninger features, the one with status "gældende" names the owner; the
            // "historisk" one is skipped.
            Assert.Equal("Dødsbo efter Hans Jensen", owner.Navn);
            // Code "15" is expected to map to no ownership text at all.
            Assert.Null(owner.Ejerforhold);
        }
    }
}
