// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace ho
{
    /// <summary>
    /// Each method returns its own name through nameof.
    /// </summary>
    public static class td
    {
        public static string F() => nameof(F);
        /// <summary>
        /// Names here come in pairs that differ only by case, such as GE and Ge, so their returned
        /// strings differ only by case too. Ordinal comparison tells them apart, but
        /// case-insensitive comparison does not.
        /// </summary>
        public static string GE() => nameof(GE);
        public static string Ge() => nameof(Ge);
        public static string GF() => nameof(GF);
        public static string Gf() => nameof(Gf);
        public static string GG() => nameof(GG);
        public static string Gg() => nameof(Gg);
        public static string GH() => nameof(GH);
        public static string Gh() => nameof(Gh);
        public static string GI() => nameof(GI);
        public static string Gi() => nameof(Gi);
        public static string GJ() => nameof(GJ);
        public static string Gj() => nameof(Gj);
        public static string GK() => nameof(GK);
        public static string Gk() => nameof(Gk);
        public static string GL() => nameof(GL);
        public static string Gl() => nameof(Gl);
        public static string GM() => nameof(GM);
        public static string Gm() => nameof(Gm);
        public static string GN() => nameof(GN);
        public static string Gn() => nameof(Gn);
        public static string hA() => nameof(hA);
        public static string Hr() => nameof(Hr);
        public static string HS() => nameof(HS);
        public static string Hs() => nameof(Hs);
        public static string HT() => nameof(HT);
        public static string Ht() => nameof(Ht);
        public static string HU() => nameof(HU);
        public static string Hu() => nameof(Hu);
        public static string HV() => nameof(HV);
        public static string Hv() => nameof(Hv);
        public static string HW() => nameof(HW);
        public static string Hw() => nameof(Hw);
        public static string HX() => nameof(HX);
        public static string Hx() => nameof(Hx);
        public static string HY() => nameof(HY);
        public static string Hy() => nameof(Hy);
        public static string HZ() => nameof(HZ);
        public static string Hz() => nameof(Hz);
    }
}
