namespace TLI
{
    public interface _TLIApplication
    {
        TypeLibInfo TypeLibInfoFromFile(string fileName);
    }

    public class TLIApplicationClass : _TLIApplication
    {
        public TypeLibInfo TypeLibInfoFromFile(string fileName) { return null; }
    }

    public class TypeLibInfo
    {
        public CoClasses CoClasses { get { return null; } }
    }

    public class CoClasses
    {
        public short Count { get { return 0; } }
    }
}
