using System;

namespace MissionToDepths.Event
{
    /// <summary>
    /// イベントのキュー
    /// </summary>
    public class EventQueue
    {
        /// <summary>
        /// ラベルID
        /// </summary>
        public string LabelID
        {
            get
            {
                // Identifies which labeled event sequence this queue runs.
                return mLabelID;
            }
            private set
            {
                mLabelID = value;
            }
        }
        /// <summary>
        /// ラベルID
        /// </summary>
        private string mLabelID = "";
        /// <summary>
        /// 進行判定フラグ
        /// </summary>
        public bool GoSign
        {
            get
            {
                return mGoSign;
            }
            private set
            {
                mGoSign = value;
            }
        }
        /// <summary>
        /// 進行判定フラグ
        /// </summary>
        private bool mGoSign = true;
        /// <summary>
        /// 現在のキューインデックス
        /// </summary>
        public int Index
        {
            get
            {
                return mIndex;
            }
            private set
            {
                mIndex = value;
            }
        }
        /// <summary>
        /// 現在のキューインデックス
        /// </summary>
        private int mIndex = 0;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="labelID">キューのラベルID</param>
        public EventQueue(string labelID)
        {
            LabelID = labelID;
        }
        /// <summary>
        /// 再開
        /// </summary>
        public void Resume()
        {
            GoSign = true;
        }
        /// <summary>
        /// 停止
        /// </summary>
        public void Pause()
        {
            GoSign = false;
        }
        /// <summary>
        /// 進行
        /// </summary>
        public void Increment()
        {
            Index += 1;
        }
    }
}
