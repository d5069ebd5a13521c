/*
 * Plain structs whose field names mirror a response: dtm wraps HentKoterRespons, which holds
 * kotedata points with nullable kote values.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalveRia.Models
{
    public struct HentKoterRespons
    {
        public string georef;
        public string elevationmodel;
        public kotedata[] data;
    }
    public struct kotedata
    {
        public string geop;
        public double? kote;
    }
    public struct dtm
    {
        public HentKoterRespons HentKoterRespons;
    }
}
