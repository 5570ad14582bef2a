using System;
using System.Linq;
using System.Windows;

namespace VelreTix
{
    public partial class App : Application
    {
        /// <summary>
        /// True when the program is started with /renewal: every certificate is offered for renewal.
        /// </summary>
        public static bool Renewal { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            Renewal = e.Args.Any(a => a.Equals("/renewal", StringComparison.OrdinalIgnoreCase));
            base.OnStartup(e);
        }
    }
}
