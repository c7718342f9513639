/*
 * Command-line entry point that registers the move business-logic assembly with ApiDispatcher,
 * then either runs a maintenance mode or calls one API. The maintenance modes execute schema.sql
 * from the program folder against the DbBase connection, run pending scheduled tasks, or consume
 * queued messages. Any other first argument is taken as an API name. It is invoked with a JSON
 * argument and an optional menu number, and the result is printed as indented JSON.
 */
using System;
using System.IO;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.BusinessLogic.RabbitMQ;
using Cloud.Public.BusinessLogic.refbill;
using Newtonsoft.Json;

namespace Transfer.Host
{
    /// <summary>
    /// 宿主：按 API 名称调用业务方法并打印结果 JSON；也运行队列任务和 RabbitMQ 消息。
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Registration runs before any argument check, so every later Invoke can resolve API
            // names from the assembly that holds BLMove.
            ApiDispatcher.Register(typeof(BRARINO.Move.BusinessLogic.BLMove).Assembly);
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: host <api> [json] [--menu N] [--report] | --schema | --queue | --consume");
                return 2;
            }
            switch (args[0])
            {
                case "--schema":
                    using (var db = new DbBase(ConfigHelper.GetValue("DbBase")))
                    {
                        db.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
                    }
                    Console.WriteLine("schema loaded");
                    return 0;
                case "--queue":
                    Console.WriteLine("{0} task(s) run", ScheduleTransHelper.RunPending());
                    return 0;
                case "--consume":
                    Console.WriteLine("{0} message(s) consumed", ProducterHelper.Consume());
                    return 0;
            }
            // The second argument is the JSON only when it does not start with "--"; for example,
            // "host x --report" invokes x with "{}".
            string json = args.Length > 1 && !args[1].StartsWith("--") ? args[1] : "{}";
            int menu = 0;
            int at = Array.IndexOf(args, "--menu");
            // Position 0 is the API name, so only a later "--menu" counts; int.Parse throws if the
            // following value is not an integer.
            if (at > 0) menu = int.Parse(args[at + 1]);
            CloudDataEntity result = Array.IndexOf(args, "--report") > 0
                ? ApiDispatcher.InvokeReport(args[0], json, menu)
                : ApiDispatcher.Invoke(args[0], json, menu);
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
            // The exit code is 0 when the result Code is 0 and 1 otherwise; the usage error
            // returns 2.
            return result.Code == 0 ? 0 : 1;
        }
    }
}
