/*
 * A list of plan items that adds no members of its own.
 */
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Plan
{
    public class PlanItems : List<PlanItem>
    {
    }
}
