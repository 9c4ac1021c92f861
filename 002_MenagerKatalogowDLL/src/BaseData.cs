/*
 * Holds a name, the Rejestr value and an id for one entry, and ToString joins them as name, flaga=
 * and id= for display.
 */
namespace MenagerKatalogowDLL
{
    public class BaseData
    {
        public string NameC { get; set; }
        public int Rejestr { get; set; }
        public int id { get; set; }

        public BaseData(string name, int rejestr, int id)
        {
            this.NameC = name;
            this.Rejestr = rejestr;
            this.id = id;
        }

        public override string ToString()
        {
            return NameC+" flaga="+Rejestr+" id="+ id;
        }
    }
}
