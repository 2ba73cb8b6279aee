using System.Runtime.Serialization;

namespace BackupUtility
{
    /// <summary>
    /// プリンタごとに保存する、バックアップ確認ダイアログの答え (JSON)
    /// </summary>
    [DataContract]
    public class DontShowMeDialogClass
    {
        //前回最後に押したボタンがYesか
        [DataMember]
        public bool LastButtonYes { get; set; } = true;

        //trueならダイアログを出さず、LastButtonYesの答えを使う
        [DataMember]
        public bool DontShoeMeBackupDialogAgain { get; set; }
    }
}
