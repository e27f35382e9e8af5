// Stand-in for a table of hidden strings: the real values are not known here and are not
// decoded, so every member returns its own name.
namespace SystemToolsWindows
{
    public static class ResourceStrings
    {
        public static string ag() => nameof(ag);
        public static string an() => nameof(an);
        public static string aQ() => nameof(aQ);
        public static string aq() => nameof(aq);
        public static string aR() => nameof(aR);
        public static string ar() => nameof(ar);
        public static string aS() => nameof(aS);
        public static string @as() => nameof(@as);
        public static string aT() => nameof(aT);
        public static string at() => nameof(at);
        public static string aU() => nameof(aU);
        public static string au() => nameof(au);
        public static string aV() => nameof(aV);
        public static string av() => nameof(av);
        public static string aW() => nameof(aW);
        public static string aw() => nameof(aw);
        public static string aX() => nameof(aX);
        public static string ax() => nameof(ax);
        public static string B() => nameof(B);
        public static string b() => nameof(b);
        public static string Bn() => nameof(Bn);
        public static string bp() => nameof(bp);
        public static string bQ() => nameof(bQ);
        public static string bq() => nameof(bq);
        public static string C() => nameof(C);
        public static string c() => nameof(c);
        public static string D() => nameof(D);
        public static string d() => nameof(d);
        public static string dj() => nameof(dj);
        public static string dp() => nameof(dp);
        public static string ds() => nameof(ds);
        public static string dx() => nameof(dx);
        public static string dY() => nameof(dY);
        public static string dy() => nameof(dy);
        public static string dZ() => nameof(dZ);
        public static string dz() => nameof(dz);
        public static string E() => nameof(E);
        public static string e() => nameof(e);
        public static string EA() => nameof(EA);
        public static string Ea() => nameof(Ea);
        public static string EB() => nameof(EB);
        public static string Eb() => nameof(Eb);
        public static string EC() => nameof(EC);
        public static string Ec() => nameof(Ec);
        public static string ED() => nameof(ED);
        public static string Ed() => nameof(Ed);
        public static string EE() => nameof(EE);
        public static string F() => nameof(F);
        public static string f() => nameof(f);
        public static string G() => nameof(G);
        public static string g() => nameof(g);
        public static string H() => nameof(H);
        public static string h() => nameof(h);
        public static string I() => nameof(I);
        public static string p() => nameof(p);
    }
}
