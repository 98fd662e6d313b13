/// <summary>
/// Plain data record of three integers (order, unit_id and ct), with no behavior.
/// </summary>
public class CTData {
   public int order;
   public int unit_id;
   public int ct;
}
