/*
 * Root label values: None is zero and carries a Description attribute, and the rest count up from
 * one in order.
 */
using System.ComponentModel;

namespace Telrarel.CommonBase
{
    public enum RootCategoryLabels
    {
        [Description("")]
        None = 0,

        General,
        Pub,
        Agilent,
        Bruker,
        Sciex,
        Shimadzu,
        Thermo,
        Waters,
    }
}
