// Stand-in for the program's hidden numeric constants. The real values are encoded and not decoded
// here; each id is returned as it is, which is no real constant but lets every loop that uses it end.
internal static class ConstantProvider
{
    public static int yyj(int id) => id;
}
