/*
 * Registers the chart library's deployment key in the static constructor, before the application
 * runs.
 */
using Arction.Wpf.Charting;

namespace ComponentAnalysisEditor {
    public partial class App : System.Windows.Application {
        static App() {
            LightningChart.SetDeploymentKey("YOUR_LIGHTNINGCHART_DEPLOYMENT_KEY");
        }
    }
}
