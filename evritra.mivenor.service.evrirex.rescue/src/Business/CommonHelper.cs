/*
 * Holds process-wide static state for the flashing flow: the chosen UI tab content, a flag saying
 * whether flashing should run, and the saved ROM file name. It also checks that a hardware code
 * belongs to a model. All of this state is static, so every caller shares the same values whether
 * or not it obtained an instance through CreateInstance.
 */
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Controls;
using evritra.mivenor.service.evrirex.rescue.Entity;
using evritra.mivenor.service.evrirex.rescue.Unity;
using System;
using System.Linq;
using evritra.mivenor.service.evrirex.rescue.manager;

namespace evritra.mivenor.service.evrirex.rescue.Business
{
    /// <summary>
    /// 该类函数种类，目前用于公共接口，包括保存MNB文件名，是否执行刷机与否，检查Hwcode
    /// </summary>
    public class CommonHelper
    {
        private static volatile CommonHelper _instance = null;
        private static readonly object lockHelper = new object();
        private CommonHelper()
        {
        }

        /// <summary>
        /// 创建类实例对象
        /// 返回：实例对象
        /// </summary>
        public static CommonHelper CreateInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test, with the volatile field, keeps two threads that both saw null from
            // creating two instances.
            if (_instance == null)
            {
                lock (lockHelper)
                {
                    if (_instance == null)
                        _instance = new CommonHelper();
                }
            }
            return _instance;
        }

        public static bool CheckHwCode(ModelNameEntity modelEntity, string Hwcode)
        {
            bool isCompatible = false;
            try
            {
                // True only when an entry's code equals Hwcode exactly and case-sensitively; a
                // null Hwcode never matches, and a null model, list or entry code throws inside
                // the try, so the method returns false instead.
                HwCodeEntity hwCode = modelEntity.HwCode.FirstOrDefault(n => n.HwCode.Equals(Hwcode));
                if (hwCode != null)
                    isCompatible = true;
            }
            catch(Exception ex)
            {

            }
            return isCompatible;
        }

        /// <summary>
        /// 当前制作UI状态
        /// </summary>
        public static TabControl_RomChoose.CurrentTabChooseContent FlashContent
        {
            get;
            set;
        }

        /// <summary>
        /// 标记：是否执行刷机
        /// </summary>
        private static bool isExecuteWork = false;
        public static bool IsExecuteWork
        {
            get { return isExecuteWork; }
            set { isExecuteWork = value; }
        }

        /// <summary>
        /// 保存ROM MNB文件名
        /// </summary>
        public static string MbnFileName { get; set; }
    }
}
