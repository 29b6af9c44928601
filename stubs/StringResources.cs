// Stand-in for the plug-in's hidden strings. The real tables are not part of this project and are
// not decoded: LookupString gives a placeholder made of the id alone, which starts with a letter so
// that it serves as an XML name and a file name, and bf hands its argument back.
public static class StringResources
{
    public static string LookupString(int id)
    {
        return "s" + id;
    }
}

public static class NameMapper
{
    public static string bf(string name)
    {
        return name;
    }
}
