/*
 * Splits a command line into words on spaces, keeping double-quoted text as one item. The
 * authentication engine uses it to read "command value" pairs. Unlike ProcessCmd, the command is
 * returned as the first item: user "ana b" gives ["user","ana b"]. With autoTrim false, quoted
 * text keeps its surrounding spaces, so " x " stays " x ".
 */
using System;
using System.Collections.Generic;
using Market.Lib.Functions;

namespace Market.Lib.Socket
{
    public static class SocketUtils
    {
        public static List<string> InterpretLine(string line, bool autoTrim = false)
        {
            string parameter = "";
            bool isString = false;
            
            List<string> _params = new List<string>();

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (c.Equals('"'))
                    if (isString)
                    {
                        // A closing quote adds the collected text even when it is empty, so ""
                        // yields an empty item.
                        _params.Add(autoTrim ? parameter.Trim() : parameter );
                        parameter = "";
                        isString = false;
                    }
                    else
                        isString = true;
                else if (!isString && c.Equals(' '))
                {
                    if (autoTrim) parameter = parameter.Trim();
                    if (!parameter.IsEmpty(true))
                        _params.Add(parameter);
                    parameter = "";
                }
                else
                    parameter += c.ToString();
            }
            if ( autoTrim ) parameter = parameter.Trim();
            if (!parameter.IsEmpty(true))
                _params.Add(parameter);

            return _params;
        }
    }
}
