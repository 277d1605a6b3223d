// Stand-in for the web service request that publishes an uploaded plan log: the published item is delivered to WebServiceOutbox on Run.
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.WebService;

namespace TorbeRo.Backup.Engine.Plan
{
    public class PlanLogNotificationTemplateRequest : IDisposable
    {
        private readonly List<string> items = new List<string>();
        private RunCancelToken cancel;

        public PlanLogNotificationTemplateRequest(Guid planId, string accountInfo, PlanStatus status, bool isBackup)
        {
            PlanId = planId;
            AccountInfo = accountInfo;
            IsBackup = isBackup;
        }

        public Guid PlanId { get; private set; }

        public string AccountInfo { get; private set; }

        public bool IsBackup { get; private set; }

        public void SetCancelToken(RunCancelToken cancelToken)
        {
            cancel = cancelToken;
        }

        public void AddItem(BackupFileWriter item)
        {
            if (item != null)
            {
                items.Add(item.HistoryPath);
            }
        }

        public void Prepare()
        {
        }

        public bool Run()
        {
            return WebServiceOutbox.Deliver("PlanLog", items.ToArray());
        }

        public void Dispose()
        {
            items.Clear();
        }
    }
}
