using System;

namespace hi2txt.lang_common.lang {

    public static class ExceptionUtil {

        public static string getMessage (Exception ex) {
            return ex.Message;
        }
    }
}
