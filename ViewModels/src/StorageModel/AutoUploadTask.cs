/*
 * Stored definition of a scheduled upload task: a message template, the run cycle mode (fixed,
 * random or cron), a cron expression and an enable flag. New tasks default to fixed mode with a
 * cycle of 5 and a preset message, and IsEnable starts false.
 */
using ViewModels.BaseModel;

namespace ViewModels.StorageModel
{
    public enum TaskRunCycleMode
    {
        TRCM_FIXED = 1,  //固定周期
        TRCM_RAND = 2,   //随机周期
        TRCM_CRON = 3    // CRON 表达式
    }


    public class AutoUploadTask : BaseStorModel
    {
        public AutoUploadTask()
        {
            TaskRunMode = TaskRunCycleMode.TRCM_FIXED;
            MessageContent = @"*MG20${dev.id},&M667?&N21AH#";
            FixedCycle = 5;
        }
        public string Name { get; set; }
        public string MessageContent { get; set; }
        public TaskRunCycleMode TaskRunMode { get; set; }
        public string CronExpress { get; set; }

        public bool IsEnable { get; set; }

        /// <summary>
        /// Any value other than random or cron, including an undefined enum value, shows as the
        /// fixed-cycle label.
        /// </summary>
        public string TaskModeName
        {
            get {
                string strModeName = "固定周期";
                switch(TaskRunMode)
                {
                    case TaskRunCycleMode.TRCM_RAND:
                        strModeName = "随机周期";
                        break;
                    case TaskRunCycleMode.TRCM_CRON:
                        strModeName = "CRON表达式";
                        break;
                }
                return strModeName;
            }
        }

        #region For FixedCycle Mode

        public int FixedCycle { get; set; }
        #endregion
    }
}
