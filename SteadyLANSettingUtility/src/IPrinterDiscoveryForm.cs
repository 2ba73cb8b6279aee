using MivaDex.StarIO;
using System.Windows.Forms;

namespace SteadyLANSettingUtility
{

    /// <summary>
    /// プリンター検索報告のインタフェース
    /// </summary>
    internal interface IPrinterDiscoveryForm
    {
        #region EventSubscription

        /// <summary>
        /// ローディング終了報告に対するプレゼンターのメソッドの登録
        /// </summary>
        /// <param name="handler">プレゼンターのメソッド</param>
        void SubscribePrinterDiscoveryFormShownEvent(PrinterDiscoveryFormShownEventHandler handler);


        /// <summary>
        /// SteadyLAN設定ボタン押下報告に対するプレゼンターのメソッドの登録
        /// </summary>
        /// <param name="handler"></param>
        void SubscribeSteadyLANSettingButtonClickedEvent(SteadyLANSettingButtonClickedEventHandler handler);


        /// <summary>
        /// Reloadボタン押下報告に対するプレゼンターのメソッドの登録
        /// </summary>
        /// <param name="handler"></param>
        void SubscribeReloadButtonClickedEvent(ReloadButtonClickedEventHandler handler);

        /// <summary>
        /// 一覧選択変更報告に対するプレゼンターのメソッドの登録
        /// </summary>
        /// <param name="handler"></param>
        void SubscribeSelectedIndexChangedEvent(SelectedIndexChangedEventHandler handler);

        #endregion


        #region Task

        /// <summary>
        /// プリンター情報の追加
        /// プリンターの一覧への登録
        /// </summary>
        /// <param name="printer">プリンター情報</param>
        void AddDiscoverdPrinter(PortInfo printer, string modelName);

        /// <summary>
        /// 現在のフォーカスステータスの取得・設定
        /// ※フォーカス＝一覧で操作中の行
        /// </summary>
        ListViewItem ListView_FocusedItem { get; set; }

        /// <summary>
        /// 現在のフォーカスの一覧での位置のインデックス取得
        /// ※フォーカス＝一覧で操作中の行
        /// </summary>
        int ListView_FocusedItem_Index { get; }

        /// <summary>
        /// SteadyLAN設定ボタンの状態値の設定
        /// true ： Enable
        /// false : Disable
        /// </summary>
        bool SteadyLANSettingButton_Enabled { set; get; }


        /// <summary>
        /// 現在のフォーカスの一覧からプリンターのモデル名を取得
        /// ※フォーカス＝一覧で操作中の行
        /// </summary>
        string Label_SelectedPrinterModel { set; }

        /// <summary>
        /// 一覧から選択中の行の選択解除
        /// </summary>
        void ClearListViewItems();
        #endregion
    }
}
