namespace CalsaBex.Orleans;

public static class ExecutorRequestSettings
{
    /// <summary>
    /// 旧 Web チャットの model request setting は削除済み。
    /// 入力欄に残った履歴値が stream payload へ戻らないよう、実行系へ渡す前に捨てる。
    /// </summary>
    public const string WithdrawnRequestModel = "model";

    /// <summary>
    /// Like WithdrawnRequestModel, this key is dropped before the settings are passed to execution.
    /// </summary>
    public const string WithdrawnRequestFusionTier = "fusionTier";

    /// <summary>
    /// Web 送信メッセージがユーザー判断待ちへ入ってよいかを表す request setting。
    /// </summary>
    public const string InteractiveUserInput = "interactiveUserInput";
}
