#define DEBUG

namespace DebugSample
{
    /// <summary>
    /// コマンドの実行コールバック
    /// </summary>
    /// <param name="host">コマンドを呼び出したホストインターフェース</param>
    /// <param name="command">入力されたコマンド</param>
    /// <param name="arguments">引数</param>
    public delegate void DebugCommandExecute(IDebugCommandHost host, string command, System.Collections.Generic.IList<string> arguments);


    /// <summary>
    /// メッセージの種類
    /// </summary>
    public enum DebugCommandMessage
    {
        /// <summary>
        /// 定形
        /// </summary>
        Standard = 1,
        /// <summary>
        /// エラー
        /// </summary>
        Error = 2,
        /// <summary>
        /// 警告
        /// </summary>
        Warning = 3,
    }


    /// <summary>
    /// コマンド実行を行えるインターフェース
    /// デバッグシステムに制御を取られた時、このインターフェースをデバッグシステムに渡して、操作を代行する
    /// </summary>
    public interface IDebugCommandExecutioner
    {
        /// <summary>
        /// コマンドを実行する
        /// </summary>
        /// <param name="command">入力された文字列</param>
        void ExecuteCommand(string command);
    }


    /// <summary>
    /// コマンド処理システムを持つインターフェース
    /// </summary>
    public interface IDebugCommandHost : IDebugEchoListner, IDebugCommandExecutioner
    {

        /// <summary>
        /// コマンドを登録する
        /// </summary>
        /// <param name="command">コマンド名</param>
        /// <param name="description">ヘルプに表示するコマンドの説明。nullを指定すればprivateのようにふるまう</param>
        /// <param name="callback">コールバック関数</param>
        void RegisterCommand(string command, string description, DebugCommandExecute callback);


        /// <summary>
        /// コマンドを削除する
        /// </summary>
        /// <param name="command">コマンド名</param>
        void UnregisterCommand(string command);


        /// <summary>
        /// 定型文メッセージを報告する
        /// </summary>
        /// <param name="text">報告する文章</param>
        void Echo(string text);


        /// <summary>
        /// 警告メッセージを報告する
        /// </summary>
        /// <param name="text">報告する文章</param>
        void EchoWarning(string text);


        /// <summary>
        /// エラーメッセージを報告する
        /// </summary>
        /// <param name="text">報告する文章</param>
        void EchoError(string text);


        /// <summary>
        /// メッセージの受信者を追加する
        /// </summary>
        /// <param name="listner">エコーについての通知を受信するインスタンス</param>
        void RegisterEchoListner(IDebugEchoListner listner);


        /// <summary>
        /// メッセージの受信者から削除する
        /// </summary>
        /// <param name="listner">エコーについての通知を受信していたインスタンス</param>
        void UnregisterEchoListner(IDebugEchoListner listner);


        /// <summary>
        /// コマンド実行インターフェースを積み込む
        /// </summary>
        /// <param name="executioner">コマンド実行インターフェース</param>
        void PushExecutioner(IDebugCommandExecutioner executioner);


        /// <summary>
        /// コマンド実行インターフェースを取り外す
        /// 既定のコマンド実行インターフェースはこの関数で取り外されない
        /// </summary>
        void PopExecutioner();
    }


    /// <summary>
    /// メッセージ受信インターフェース
    /// </summary>
    public interface IDebugEchoListner
    {
        /// <summary>
        /// 受け取ったメッセージを提示する
        /// </summary>
        /// <param name="messageType">メッセージの種類</param>
        /// <param name="text">受け取ったメッセージ</param>
        void Echo(DebugCommandMessage messageType, string text);
    }
}
