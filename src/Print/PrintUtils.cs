/*
 * Small static helpers: one gives the current Unix time in milliseconds, and two turn a
 * comma-separated list of type=value parts into the values joined by dots.
 */
using System;
using System.Text;

namespace iPrint.Common.Print
{
    public class PrintUtils
    {
        public static long CurrentUnixTimeMilliseconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Null gives null. A string without a comma gives the text after its first '=', or the
        /// whole string when it has no '='. A part lacking '=' is kept whole. Example:
        /// cn=PSM,ou=Servers,o=Org yields PSM and then PSM.Servers inside the loop, and Org is
        /// added after the loop, giving PSM.Servers.Org.
        /// </summary>
        public static String ConvertToTypeless(String typed)
        {
            String typeless = "";
            String tmpstring = "";
            int index = - 1;
            int oldindex = 0;
            int startindex = 0;
            bool bObjtypefound = false;

            if (typed != null)
            {
                index = typed.IndexOf(",");
            }
            else {
                return null;
            }
            if (-1 == index)
            {
                int equalsIndex = typed.IndexOf("=");
                if (equalsIndex != -1)
                {
                    return typed.Substring(equalsIndex + 1);
                }
                return typed;
            } 
            
            // startindex always points just past the last comma handled, and index is turned back
            // into a position in the whole string. The final part is therefore read from
            // startindex after the loop.
            while(-1 != index)
            {
                tmpstring = typed.Substring(startindex, (index - startindex));
                startindex = index = index + 1;
                oldindex = tmpstring.IndexOf("=");
                StringBuilder tmp = new StringBuilder();
                if (bObjtypefound == false)
                {
                    typeless += tmpstring.Substring(oldindex + 1);
                    bObjtypefound = true;
                }
                else
                {
                    tmp.Append(typeless);
                    tmp.Append(".");
                    tmp.Append(tmpstring.Substring(oldindex + 1));
                    typeless = tmp.ToString();

                }
                oldindex = 0;
                tmpstring = typed.Substring(startindex);
                index = tmpstring.IndexOf(",");
                if (-1 != index)
                {
                    index += startindex;
                }

            }
            oldindex = tmpstring.IndexOf("=");
            typeless = typeless + "." + typed.Substring(startindex + oldindex + 1);
            return typeless;
        }
        /// <summary>
        /// Unlike ConvertToTypeless, the result starts with a dot, an escaped comma does not split,
        /// and '+', '=' and '.' inside a value get a backslash unless one already precedes them.
        /// Example: cn=a.b,o=Org gives .a\.b.Org. Null or empty input gives null, and input whose
        /// first '=' is missing, first or last gives an empty string.
        /// </summary>
        public static String getTypelessDN(String fqdn)
        {
            if (fqdn == null || fqdn.Length == 0)
            {
                return null;
            }

            StringBuilder typedDN;
            int src;
			bool more = true;

            typedDN = new StringBuilder();
            src = 0;
			while (more) {
				int idx = fqdn.IndexOf('=', src);
				if(idx > 0 && (idx + 1 < fqdn.Length)){
					char lastChar = ' ';
					typedDN.Append('.');
					bool dotFound = false;
					idx++;
					while(idx < fqdn.Length && !dotFound) {
						char ch = fqdn[idx++];
						if(ch == ',' && lastChar != '\\') {
							dotFound = true;
						}else {
							switch(ch){
								case '+' :
								case '=' :
								case '.' :
									if(lastChar != '\\') {
										typedDN.Append('\\');
                                    }
                                    break;
							}
							typedDN.Append(ch);
							lastChar = ch;
						}
					}
					more = dotFound;
					src = idx;
				}else {
					more = false;
				}
			}
			return typedDN.ToString();
        }

    }
}
