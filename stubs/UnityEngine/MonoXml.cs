// Engine stand-in (Unity is not rebuilt): Mono.Xml.SecurityParser, which is internal in Mono's
// mscorlib; SecurityElement.FromString does the parsing.
using System.Security;

namespace Mono.Xml
{
    public class SecurityParser
    {
        SecurityElement root;
        public void LoadXml(string xml) { root = SecurityElement.FromString(xml); }
        public SecurityElement ToXml() { return root; }
    }
}
