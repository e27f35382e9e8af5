// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace fo
{
    /// <summary>
    /// Names in pairs such as FD and Fd differ only by case and return different strings.
    /// </summary>
    public static class gk
    {
        public static string Dy() => nameof(Dy);
        public static string Eb() => nameof(Eb);
        public static string FD() => nameof(FD);
        public static string Fd() => nameof(Fd);
        public static string FE() => nameof(FE);
        public static string Fe() => nameof(Fe);
        public static string FF() => nameof(FF);
        public static string Ff() => nameof(Ff);
        public static string FG() => nameof(FG);
        public static string Fg() => nameof(Fg);
        public static string FH() => nameof(FH);
        public static string Fh() => nameof(Fh);
        public static string FI() => nameof(FI);
        public static string Fi() => nameof(Fi);
        public static string FJ() => nameof(FJ);
        public static string Fj() => nameof(Fj);
        public static string FK() => nameof(FK);
        public static string Fk() => nameof(Fk);
        public static string FL() => nameof(FL);
        public static string Fl() => nameof(Fl);
        public static string FM() => nameof(FM);
        public static string Fm() => nameof(Fm);
        public static string FN() => nameof(FN);
        public static string Fn() => nameof(Fn);
        public static string FO() => nameof(FO);
        public static string Fo() => nameof(Fo);
        public static string FP() => nameof(FP);
        public static string Fp() => nameof(Fp);
        public static string FQ() => nameof(FQ);
        public static string Fq() => nameof(Fq);
        public static string FR() => nameof(FR);
        public static string Fr() => nameof(Fr);
        public static string FS() => nameof(FS);
        public static string Fs() => nameof(Fs);
        public static string FT() => nameof(FT);
        public static string Ft() => nameof(Ft);
    }
}
