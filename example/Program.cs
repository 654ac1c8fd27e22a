// Does a game's part: starts the DRM back end as a game would, and prints its answers.
using System;
using SelbeRio.Common.ThreadTracker;
using SelbeRio.Interface.DRM.Code.V4;
using SelbeRio.Interface.DRM.Code.V4.Activation;
using UnityEngine;

if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <SaveFolder> <PackageName> [key]");
    return 1;
}

string saveFolder = args[0];
string packageName = args[1];

// The tracker is added on this thread before anything else, which is what lets the next line
// report true here.
new GameObject("ThreadTracker").AddComponent<UnityThreadTracker>();
Console.WriteLine("Main thread: " + UnityThreadTracker.IsMainThread());

// Created before the backend is used, so DRM-tagged messages logged from here on also reach the
// log file.
DRMLogFileWriter.Create(packageName);

CodeDRMBackendV4 backend = new CodeDRMBackendV4();
// Listeners are attached before the queries. QuerySupport throws when no listener is attached, as
// BackendTests checks.
backend.SuportStatusUpdated += (supported, target) => Console.WriteLine("Supported: " + supported);
backend.PurchaseStatusUpdated += (purchased, target) => Console.WriteLine("Purchased: " + purchased);
backend.Initialize(new DRMV4Param(saveFolder, packageName));
backend.QuerySupport();
backend.QueryPurchaseStatus();

if (args.Length > 2)
{
    // An optional third argument is the key. The result is saved to the same save folder given to
    // Initialize, and only when the code is SUCCESS.
    Activation.Activate(args[2], packageName, backend.FingerprintStorage, (code, result, isTransmitError) =>
    {
        Console.WriteLine("Activation: " + code);
        if (code == ActivationStatusCode.SUCCESS)
        {
            result.Save(saveFolder);
        }
    });
}

// Exits with 0 whatever the activation outcome. Only a missing argument gives 1.
return 0;
