/*
 * Character-by-character substitution: each character of intab maps to the outab character at the
 * same index, and Translate replaces mapped characters while keeping all others.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace ElreRel
{
    public class StrTrans
    {
        readonly Dictionary<char, char> _trans;

        public StrTrans(string intab, string outab)
        {
            // A repeated character in intab makes ToDictionary throw, and an outab shorter than
            // intab fails on indexing.
            _trans = Enumerable.Range(0, intab.Length).ToDictionary(i => intab[i], i => outab[i]);
        }

        public string Translate(string src)
        {
            var sb = new StringBuilder(src.Length);

            foreach (var c in src)
            {
                sb.Append(_trans.ContainsKey(c) ? _trans[c] : c);
            }

            return sb.ToString();
        }
    }
}
