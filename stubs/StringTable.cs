// Stand-in for the program's hidden string table. The real table holds encoded texts that are not
// decoded here; each id gives a placeholder that names it and stands in for no real string.
internal static class StringTable
{
    public static string yyd(int id) => "<hidden " + id + ">";

    public static string Get(int id) => yyd(id);
}
