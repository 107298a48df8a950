namespace hi2txt.lang_java.lang {

    public static class Character {

        /// <summary>
        /// The value of the digit in the radix, or -1 when it is not one.
        /// </summary>
        public static int digit (char ch, int radix) {
            int value = ch >= '0' && ch <= '9' ? ch - '0'
                : ch >= 'a' && ch <= 'z' ? ch - 'a' + 10
                : ch >= 'A' && ch <= 'Z' ? ch - 'A' + 10
                : -1;
            return value < radix ? value : -1;
        }

        public static char toUpperCase (char ch) {
            return char.ToUpperInvariant (ch);
        }
    }
}
