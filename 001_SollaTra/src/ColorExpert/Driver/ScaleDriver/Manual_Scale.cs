using System.IO.Ports;



using SollaTra.ColorExpert.Driver.Config;



namespace SollaTra.ColorExpert.Driver.ScaleDriver

{
    //秤类:操作员手动输入

    class Manual_Scale : IScale
    {
        /// <summary>
        /// Driver执行状态
        /// </summary>
        public int OperationStatus { get; private set; }

        //构造函数 初始化
        public Manual_Scale()
        {
           
            // Status never changes; every call on this variant counts as success.
            this.OperationStatus = 0;

        }


        /// <summary>
        /// 打开秤
        /// </summary>
        /// <returns></returns>
        public bool OpenScale(string portname)
        {

            // There is no port, so open, close and power calls always succeed and do nothing.
            return true;
        }
        /// <summary>
        /// 关闭秤
        /// </summary>
        /// <returns></returns>
        public bool CloseScale()
        {

            return true;
        }

        /// <summary>
        /// 开机
        /// </summary>
        /// <returns></returns>
        public bool PowerOnScale()
        {

            return true;

        }
        /// <summary>
        /// 关机
        /// </summary>
        /// <returns></returns>
        public bool PowerOffScale()
        {

            return true;
        }
        /// <summary>
        /// 输入重量
        /// </summary>
        public event InputWeightHandler InputWeight;

        /// <summary>
        /// 读取重量
        /// </summary>
        /// <returns></returns>
        public double GetWeight()
        {
            // Zero is returned when no handler is attached to InputWeight, not NaN as with the
            // serial scales.
            double weight = 0;

            if (this.InputWeight != null)
            {
                weight = this.InputWeight();
            }

            return weight;
        }
        /// <summary>
        /// 去皮
        /// </summary>
        /// <returns></returns>
        public double ThrowTare()
        {

            // Tare and zero are no-ops; the operator's typed value is taken as the weight as
            // given.
            return 0;
        }

        /// <summary>
        /// 清零
        /// </summary>
        /// <returns></returns>
        public bool ClearZero()
        {

            return true;
        }
        /// <summary>
        /// 数据是否需要重复获取
        /// </summary>
        public bool IsNeedRetry()
        {

            return true;

        }
        /// <summary>
        /// 清空秤缓存
        /// </summary>
        public void ClearBuffer()
        {
        }

        /// <summary>
        /// 终止秤的注水操作
        /// </summary>
        public void StopScale()
        {
        }
    }

}
