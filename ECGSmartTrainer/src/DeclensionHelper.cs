namespace ECGSmartTrainer
{
    /// <summary>
    /// Picks the Russian noun form that goes with a number: one (1, 21, 101...), few (2-4, 22-24...)
    /// or many (0, 5-20, 25-30...).
    /// </summary>
    public static class DeclensionHelper
    {
        public static string Generate(int number, string one, string few, string many)
        {
            int n = System.Math.Abs(number) % 100;
            if (n >= 11 && n <= 19)
            {
                return many;
            }

            switch (n % 10)
            {
                case 1:
                    return one;
                case 2:
                case 3:
                case 4:
                    return few;
                default:
                    return many;
            }
        }
    }
}
