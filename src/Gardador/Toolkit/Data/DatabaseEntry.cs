/*
 * The base type of database entries, carrying only a serializable name.
 */
namespace Gardador.Toolkit.Data
{
    [System.Serializable]
    public class DatabaseEntry
    {
        public string name;
    }
}
