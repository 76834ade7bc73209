/*
 * Reads a text, a regex pattern and a rule string from the command line, turns every match into an
 * Item through PlatformApi.ConvertToModelList, and prints the wrapped reply as JSON on standard
 * output.
 */
using System;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Microsoft.Net.Helper;

namespace Example {

    public class Item {

        public string Name { get; set; }

        public string Value { get; set; }

        public string KeysCode { get; set; }
    }

    public class Program {

        // Arguments: a text, a regex pattern and a rule string such as "Name~1~1|Value~2".
        public static void Main(string[] args) {
            object reply;
            // Any missing or empty argument gives the -2 reply, with code 300 as ReplyTests shows,
            // and no data.
            if (args.Length < 3 || string.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]) || string.IsNullOrEmpty(args[2]))
            {
                reply = PlatformApi.getReturnData(-2, null);
            }
            else {
                MatchCollection matchs = Regex.Matches(args[0], args[1]);
                // Each rule entry reads as property~group~flag, so "Name~1~1|Value~2" fills Name
                // from group 1 and Value from group 2.
                reply = PlatformApi.getReturnData(0, PlatformApi.ConvertToModelList<Item>(matchs, args[2]));
            }
            Console.WriteLine(new JavaScriptSerializer().Serialize(reply));
        }
    }

}
