/*
 * Builds the display text for a task row. A title or description stored in the current language is
 * used first. When that text is empty, a "$task_<code>_title" or "$task_<code>_description" key is
 * translated instead. GetArgs fills the {name} and {x} placeholders once per instance. It takes
 * the text after the first ':' in dstask and, depending on parse_type, turns it into a looked-up
 * row name or a lower-cased translation key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable()]
public class DefAlphaTask : DefGeneric
{
    public int id;
    public int qttask;
    public int reward;
    public string code;
    public string dstask;
    public string patch;
    public AlphaTaskParseType parse_type;
    public AlphaTaskTpEvent tp_event;
    public string title_ptbr;
    public string title_enus;
    public string description_ptbr;
    public string description_enus;
    public bool legacy;
    
    /// <summary>
    /// Per-instance cache of placeholder values. GetArgs fills it only while it is empty, so later
    /// reads of title or description reuse the first result.
    /// </summary>
    Dictionary<string, string> args = new Dictionary<string, string>();

    void GetArgs()
    {
        if (args.Keys.Count == 0)
        {
            int argId;
            // For dstask "kill:12" the argument is "12". Without a ':' it falls back to "0".
            string[] split = dstask.Split(':');
            string argName = split.Count() > 1 ? split[1] : "0";
            // A non-numeric argument leaves argId at 0, so the id lookups below simply find nothing
            // and keep the raw text.
            int.TryParse(argName, out argId);

            // Id-based types replace the raw argument with the matching row's localized name. For
            // example, MAP with argument 12 shows map 12's name.
            if (parse_type == AlphaTaskParseType.CARD)
            {
                var card = Client.DB.card.Find(x => x.id == argId);
                if (card != null)
                    argName = card.name;
            }

            // Key-based types build a translation key instead. For example, ELEMENT with argument
            // "FIRE" becomes "$element_fire".
            if (parse_type == AlphaTaskParseType.CARD_MAINTYPE)
                argName = ("$card_maintype_" + split[1]).ToLower();

            if (parse_type == AlphaTaskParseType.ELEMENT)
                argName = ("$element_" + split[1]).ToLower();

            if (parse_type == AlphaTaskParseType.ITEM)
            {
                var item = Client.DB.item.Find(x => x.id == argId);
                if (item != null)
                    argName = item.name;
            }
            if (parse_type == AlphaTaskParseType.ITEM_CATEGORY)
                argName = ("$item_category_" + split[1]).ToLower();

            if (parse_type == AlphaTaskParseType.ITEM_TYPE)
                argName = ("$item_type_" + split[1]).ToLower();

            if (parse_type == AlphaTaskParseType.ITEM_SUBTYPE)
                argName = ("$item_subtype_" + split[1]).ToLower();

            if (parse_type == AlphaTaskParseType.ITEM_RARITY)
                argName = ("$item_rarity_" + split[1]).ToLower();
                      
            if (parse_type == AlphaTaskParseType.JOB)
            {
                var job = Client.DB.job.Find(x => x.id == argId);
                if (job != null)
                    argName = job.name;
            }

            if (parse_type == AlphaTaskParseType.MAP)
            {
                var map = Client.DB.map.Find(x => x.id == argId);
                if (map != null)
                    argName = map.name;
            }

            if (parse_type == AlphaTaskParseType.PROFESSION)
            {
                var profession = Client.DB.profession.Find(x => x.id == argId);
                if (profession != null)
                    argName = profession.name;
            }

            if (parse_type == AlphaTaskParseType.QUEST)
            {
                var quest = Client.DB.quest.Find(x => x.id == argId);
                if (quest != null)
                    argName = quest.name;
            }

            // {x} is always the required count qttask, whatever the parse type.
            args["x"] = qttask.ToString();
            args["name"] = argName;
        }
    }

    public string title
    {
        get
        {
            // Title placeholders are filled only on the translated path. A stored title is
            // returned exactly as written.
            var lg = GameData.LG(title_ptbr, title_enus);
            if (lg == null || lg == "") 
            {
                GetArgs();
                lg = Translator.Translate("$task_" + code + "_title");
                lg = lg.Replace("{name}", args["name"]);
                lg = lg.Replace("{x}", args["x"]);
            }

            return lg;
        }
    }
    public string description
    {
        set
        {
            if (GameData.language == Language.pt_BR)
                description_ptbr = value;
            else
                description_enus = value;
        }
        get
        {
            
            var lg = GameData.LG(description_ptbr, description_enus);
            // Arguments are prepared before the empty check because the placeholders are replaced
            // on both paths.
            GetArgs();
            if (lg == null || lg == "")
                lg = Translator.Translate("$task_" + code + "_description");

            lg = lg.Replace("{name}", args["name"]);
            lg = lg.Replace("{x}", args["x"]);
            // Writes the filled text back into the current language's field through the setter.
            // From then on the stored text is used and the translation key is not read again.
            description = lg;

            // A count of 1 translates "$qty_once". A count of 3 translates "3 $qty_times".
            string qty = Translator.Translate(qttask == 1 ? "$qty_once" : qttask + " $qty_times");

            // "$qtyx" must be replaced before "$qty". Otherwise "$qtyx" would turn into "3x" and
            // the longer token would never match.
            lg = lg.Replace("$qtyx", qty);
            lg = lg.Replace("$qty", qttask.ToString());
            
            return lg;
        }
    }
}
