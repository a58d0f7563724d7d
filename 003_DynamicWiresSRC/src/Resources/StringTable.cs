namespace Resources
{
    // Texts of the DynamicWires part (6-30 and 159-188 as in 001's kit); one accessor per index called.
    internal static class StringTable
    {
        public static string Text6() => "ALRAVIO";
        public static string Text7() => "Alravio";
        public static string Text8() => "Bridge";
        public static string Text9() => "DynamicWires";
        public static string Text10() => "QuickParam";
        public static string Text11() => "Loop";
        public static string Text12() => "PieMenu";
        public static string Text13() => "Noise";
        public static string Text14() => "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 256 256\" role=\"img\" aria-label=\"";
        public static string Text15() => "\">";
        public static string Text16() => "</svg>";
        public static string Text17() => "Alravio.";
        public static string Text18() => ": ";
        public static string Text19() => "mnuAS_";
        public static string Text20() => "d2";
        public static string Text21() => "_";
        public static string Text22() => "mnuAlravioSeed";
        public static string Text23() => "v";
        public static string Text24() => "mnuAS_00_About";
        public static string Text25() => "";
        public static string Text26() => "mnuAS_00_About_Sep";
        public static string Text27() => "mnuFile";
        public static string Text28() => "lic";
        public static string Text29() => "==";
        public static string Text30() => "=";
        public static string Text115() => "Merge failed: ";
        public static string Text116() => "Merge";
        public static string Text117() => "Merge preview failed: ";
        public static string Text118() => "Merge ";
        public static string Text119() => "3cadddef-1e2b-4c09-9390-0e8f78f7609f";
        public static string Text120() => "Relay";
        public static string Text121() => "Relay failed: ";
        public static string Text122() => "Relay preview failed: ";
        public static string Text159() => "#";
        public static string Text160() => "X2";
        public static string Text161() => " ";
        public static string Text162() => "<path d=\"";
        public static string Text163() => "\" fill=\"none\" stroke=\"";
        public static string Text164() => "\" stroke-width=\"";
        public static string Text165() => "\" stroke-linecap=\"round\" stroke-linejoin=\"round\"/>";
        public static string Text166() => "\" fill=\"";
        public static string Text167() => "\"/>";
        public static string Text168() => "<rect x=\"";
        public static string Text169() => "\" y=\"";
        public static string Text170() => "\" width=\"";
        public static string Text171() => "\" height=\"";
        public static string Text172() => "\" rx=\"";
        public static string Text173() => "M";
        public static string Text174() => "V";
        public static string Text175() => "A";
        public static string Text176() => " 0 0 1 ";
        public static string Text177() => " ";
        public static string Text178() => " C";
        public static string Text179() => " 0 ";
        public static string Text180() => "0";
        public static string Text181() => "1";
        public static string Text182() => " 1 ";
        public static string Text183() => "<path d=\"M";
        public static string Text184() => "\" stroke-linecap=\"butt\"/>";
        public static string Text185() => "<circle cx=\"";
        public static string Text186() => "\" cy=\"";
        public static string Text187() => "\" r=\"";
        public static string Text188() => "Z";
    }
}
