/*
 * Structs where tingbogResponse holds tingbog items, each only a uuid.
 */
namespace DalveRia.Models
{
    public struct tingbog
    {
        public string uuid;
    }
    public struct tingbogResponse
    {
        public tingbog[] items;
    }
}
