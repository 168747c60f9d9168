namespace CalvaRa
{
    static class TalveNixNumbers
    {
        /// <summary>
        /// The row of a version: how many versions were made before it on its way from "0"
        /// ("7" and "3.4" are both in row 7).
        /// </summary>
        public static int calcRow(string version)
        {
            int row = 0;
            for (string v = Namer.PreviousVersion(version); v != null; v = Namer.PreviousVersion(v))
            {
                row++;
            }
            return row;
        }
    }
}
