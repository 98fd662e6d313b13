/*
 * Carries the outcome of adding an item or a card: status starts true, plus error text and the new
 * entry. ToGeneric keeps only status and error.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AddItemResult
{
    public string error;
    public NewItem newItem;
    public bool status = true;
    public List<int> tempIds = new List<int>();

    public WsGenericData ToGeneric()
    {
        return new WsGenericData() { status = status, error = error };
    }
}

[Serializable]
public class AddCardResult
{
    public string error;
    public NewCard newCard;
    public bool status = true;
}
