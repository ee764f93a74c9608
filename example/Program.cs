// What an app does with the agent; each line that the native agent receives is printed.
using System;
using System.Collections.Generic;
using Prisatix.MAUI;
using Prisatix.MAUI.Native;

Agent agent = Agent.Instance;
agent.Start(new Dictionary<string, object>
{
    { "DTXApplicationID", "example-app" },
    { "DTXBeaconURL", "https://beacon.example.com/mbeacon" },
    { "DTXLogLevel", "INFO" },
});

// The action stays open until LeaveAction near the end, so the event, the value and the request
// tag below all fall inside it.
IActionBinding action = agent.EnterAction("Load orders");
IActionBinding child = action.EnterAction("Parse orders");
action.ReportEvent("orders requested");
child.ReportValue("orders", 12);

string url = "https://shop.example.com/orders";
// The tag comes from the parent action, which ties the timed request to "Load orders"; the same
// tag is then handed to GetWebRequestTiming.
string tag = action.GetRequestTag(url);
IWebRequestTiming timing = agent.GetWebRequestTiming(tag, url);
timing.StartWebRequestTiming();
timing.StopWebRequestTiming(url, 200, "OK", 312, 2048);

agent.IdentifyUser("jane");
agent.SendEvent("checkout", new Dictionary<string, object>
{
    { "items", 3 },
    { "express", true },
    { "codes", new[] { "A1", "B2" } },
});

agent.ApplyUserPrivacyOptions(new UserPrivacyOptions(DataCollectionLevel.Performance, true));
UserPrivacyOptions options = agent.GetUserPrivacyOptions();
Console.WriteLine($"privacy options read back: {options.DataCollectionLevel}, crash reporting opted in {options.CrashReportingOptedIn}");

// The child is left before its parent, the reverse of the order in which they were entered.
child.LeaveAction();
action.LeaveAction();
agent.Shutdown();
agent.FlushEvents();
