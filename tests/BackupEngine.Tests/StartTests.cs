/*
 * Exercises the engine's start path. MakeSettings writes a settings folder with accounts.xml,
 * holding one local-folder account, and plans/<id>.xml, holding one file plan whose account ID is
 * chosen by the test. Program.Main and BackupRunner.RunPlan take the plan ID and that folder. The
 * tests check the exit code, the text in logs/<id>.log or logs/engine.log, and the PlanStatus
 * saved for the plan. One test loads duration values from a plan file and engine.xml instead of
 * running anything.
 */
using System;
using System.IO;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Every test's accounts.xml uses this ID; a test passes a new GUID instead to make the plan
    /// point at an account that does not exist.
    /// </summary>
    private static readonly Guid AccountId = Guid.NewGuid();

    /// <summary>A settings folder with one local-folder account and one file plan on it (the README's shape).</summary>
    private static string MakeSettings(Guid planId, Guid connectionId)
    {
        string folder = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "plans"));
        File.WriteAllText(Path.Combine(folder, "accounts.xml"),
            "<Accounts><FileSystemConnection><ID>" + AccountId + "</ID><DisplayName>Local</DisplayName>" +
            "<RootPath>" + Path.Combine(folder, "storage") + "</RootPath></FileSystemConnection></Accounts>");
        File.WriteAllText(Path.Combine(folder, "plans", planId + ".xml"),
            "<Plan><ID>" + planId + "</ID><Name>Documents</Name><ConnectionID>" + connectionId + "</ConnectionID></Plan>");
        return folder;
    }

    private static string PlanLog(string folder, Guid planId)
    {
        return File.ReadAllText(Path.Combine(folder, "logs", planId + ".log"));
    }

    [Fact]
    public void MainWithoutPlanIdReturnsOne()
    {
        Assert.Equal(1, Program.Main(new string[0]));
    }

    [Fact]
    public void FilePlanIsRefusedByTheLicence()
    {
        Guid planId = Guid.NewGuid();
        string folder = MakeSettings(planId, AccountId);

        // With no licence bypass, the file plan goes through the licence check and the run returns
        // 1.
        Assert.Equal(1, Program.Main(new[] { planId.ToString(), folder }));

        Assert.Contains("licence server refused", PlanLog(folder, planId));
        PlanStatus status = PlanStatus.Load(planId);
        Assert.Equal(ExecutionStatus.FAILED, status.Mode);
        // The refusal is saved as a FAILED status with a LicenseError.
        Assert.IsType<LicenseError>(status.Error);
    }

    [Fact]
    public void DurationsLoadFromThePlanFileAndEngineXml()
    {
        Guid planId = Guid.NewGuid();
        string folder = MakeSettings(planId, AccountId);
        // Durations are written in ISO 8601 form: PT5M is five minutes and P1D one day.
        File.WriteAllText(Path.Combine(folder, "engine.xml"),
            "<EngineSettings><InstantBackupInterval>PT5M</InstantBackupInterval><InstantBackupNotificationInterval>P1D</InstantBackupNotificationInterval></EngineSettings>");
        EngineSettings.DefaultSettingsFolder = folder;
        // The plan's settings file is replaced with a RestoreDiskImageTestPlan holding PT20M and
        // PT2H, and LoadPlan returns that type.
        File.WriteAllText(LicenseValidator.GetSettingsFile(new Plan { ID = planId }),
            "<RestoreDiskImageTestPlan><CheckTime>PT20M</CheckTime><Schedule><StopAfter>PT2H</StopAfter></Schedule></RestoreDiskImageTestPlan>");
        var plan = (RestoreDiskImageTestPlan)LicenseValidator.LoadPlan(planId.ToString());
        Assert.Equal(TimeSpan.FromMinutes(20), plan.CheckTime);
        Assert.Equal(TimeSpan.FromHours(2), plan.Schedule.StopAfter);
        Assert.Equal(TimeSpan.FromMinutes(5), EngineSettings.Instance.InstantBackupInterval);
        Assert.Equal(TimeSpan.FromDays(1), EngineSettings.Instance.InstantBackupNotificationInterval);
    }

    [Fact]
    public void UnknownPlanIdReturnsOne()
    {
        Guid planId = Guid.NewGuid();
        // The plans folder holds a plan under a different ID, so the ID passed in is unknown.
        string folder = MakeSettings(Guid.NewGuid(), AccountId);

        Assert.Equal(1, Program.Main(new[] { planId.ToString(), folder }));

        Assert.Contains(planId + " is not defined", File.ReadAllText(Path.Combine(folder, "logs", "engine.log")));
        // The run ends before any status is saved for the unknown plan.
        Assert.Null(PlanStatus.Load(planId));
    }

    [Fact]
    public void PlanWithoutItsConnectionFailsWithAccountNotDefined()
    {
        Guid planId = Guid.NewGuid();
        // The plan names an account ID missing from accounts.xml.
        string folder = MakeSettings(planId, Guid.NewGuid());

        Assert.Equal(1, Program.Main(new[] { planId.ToString(), folder }));

        PlanStatus status = PlanStatus.Load(planId);
        Assert.Equal(ExecutionStatus.FAILED, status.Mode);
        Assert.IsType<AccountNotDefinedError>(status.Error);
    }

    [Fact]
    public void PlanAlreadyRunningIsLeftAlone()
    {
        Guid planId = Guid.NewGuid();
        string folder = MakeSettings(planId, AccountId);
        EngineSettings.DefaultSettingsFolder = folder;
        string lockName = new BasePlan { ID = planId }.GetPlanIsRunningMutexPath();
        // Holding the plan's running mutex first makes RunPlan find the plan already running.
        MutexHelper.Acquire(lockName);
        try
        {
            Assert.False(new BackupRunner().RunPlan(new[] { planId.ToString(), folder }));

            // RunPlan returns false without releasing the held mutex, and it logs nothing about
            // the licence.
            Assert.True(MutexHelper.IsLocked(lockName));
            Assert.DoesNotContain("licence", PlanLog(folder, planId));
        }
        finally
        {
            MutexHelper.b(lockName);
        }
    }
}
