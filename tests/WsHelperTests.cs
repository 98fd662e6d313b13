/*
 * Each test boots the game, calls BeforeSend so the canvas overlay comes up, then hands a reply
 * deserialized from the server's JSON to AfterSend. It checks the modal, which callbacks ran, the
 * player's gold and the overlay. A failed reply brings an alert, a rollback and a hidden overlay;
 * a succeeded one runs only the success callback.
 */
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// WsHelper.AfterSend on replies as the server sends them, in the program's first scene.
/// </summary>
[Collection("Engine")]
public class WsHelperTests
{
    readonly GameFixture fixture;

    public WsHelperTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    void Boot()
    {
        fixture.StartGame();
    }

    /// <summary>
    /// Fails the test unless the engine shows the overlay within RunUntil's limit of 2.
    /// </summary>
    static GameObject SendShowingOverlay(string text)
    {
        WsHelper.BeforeSend(text);
        GameObject overlay = CanvasController.Overlay().gameObject;
        Assert.True(EngineRunner.RunUntil(() => overlay.activeSelf, 2));
        return overlay;
    }

    [Fact]
    public void FailedReplyIsAlertedAndRolledBack()
    {
        Boot();
        MyPlayer player = MyPlayer.Get();
        // The purchase was already applied locally: 500 gold less 120.
        player.SetCore(new DBPlayer { currency_gold = 380 });
        GameObject overlay = SendShowingOverlay("$buying_item...");
        var remote = JsonConvert.DeserializeObject<WsFallbackData>(
            @"{ ""status"": false, ""error"": ""$not_enough_gold"", ""core"": { ""currency_gold"": 500 } }");
        bool succeeded = false;

        // The third callback is the rollback: it restores the reply's core, so gold goes from 380
        // back to 500.
        WsHelper.AfterSend(remote, () => succeeded = true, () => player.SetCore(remote.core), "$buying_item_failed (remote)");

        Modal alert = ModalController.Get().GetModal();
        Assert.NotNull(alert);
        Assert.Equal("$buying_item_failed (remote)", alert.GetTitle());
        string error = Translator.Translate("$not_enough_gold");
        // A non-empty translation keeps the Contains check below from matching an empty text.
        Assert.False(string.IsNullOrEmpty(error));
        Assert.Contains(error, alert.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text));
        Assert.False(succeeded);
        Assert.Equal(500, player.GetGold());
        Assert.False(overlay.activeSelf);
    }

    [Fact]
    public void SucceededReplyRunsTheCallbackWithoutAlert()
    {
        Boot();
        GameObject overlay = SendShowingOverlay("$changing_password...");
        var result = JsonConvert.DeserializeObject<WsGenericData>(@"{ ""status"": true }");
        bool done = false;

        // The instance form on WsGenericData is given no rollback.
        result.AfterSend(() => done = true, "$failed_to_change_password");

        Assert.True(done);
        Assert.Null(ModalController.Get().GetModal());
        // On success the overlay stays up for the callback to hide.
        Assert.True(overlay.activeSelf);
    }
}
