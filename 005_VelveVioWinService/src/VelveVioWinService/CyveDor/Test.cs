using System;
using System.Windows.Forms;

namespace CyveDor
{
    /// <summary>
    /// Window mode (IsRunAsWindow=true): runs the service in this process and shows the publishing test form
    /// </summary>
    public class Test : TestPublishingTaskData
    {
        private readonly CyveDor service = new CyveDor();

        protected override void OnLoad(EventArgs e)
        {
            service.Start();
            base.OnLoad(e);
        }
    }
}
