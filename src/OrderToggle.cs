/*
 * Toggle over GenericOrdering values using OrderToggleEntry; adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrderToggle : GenericToggle<GenericOrdering, OrderToggleEntry>
{

}
