/*
 * Runs a caller-supplied handler on the thread that owns a Windows Forms control. DoWork waits for
 * the handler and hands back its result, while DoWorkAsync queues it on that thread and returns at
 * once. Both call the handler directly when the caller is already on the owning thread.
 */
using System.Windows.Forms;

namespace System.Form
{
    /// <summary>
    /// 返回务实
    /// </summary>
    public class Return
    {
        /// <summary>
        /// Points at DoWork, because Invoke and BeginInvoke need a Delegate. The marshalled call
        /// re-enters DoWork on the owner thread, where InvokeRequired is false, so the handler then
        /// runs directly.
        /// </summary>
        private Return_Foreach _Return_Foreach;

        public delegate object Return_Handler(string Key, object Value, object Parameter, object UserState);
        /// <summary>
        /// 功能实体的协议说明,Invoke标准接口
        /// </summary>
        /// <param name="Key">对外说明</param>
        /// <param name="Value">使用值</param>
        /// <param name="Parameter">该方法的参数</param>
        /// <param name="UserState">操作时的用户状态</param>
        /// <returns>操作处理结果</returns>		
        public delegate object Return_Foreach(Control p_Reference, Return_Handler p_Return_Shebang, string Key, object Value, object Parameter, object UserState);

        public Return()
        {
            _Return_Foreach = DoWork;
        }

        /// <summary>
        /// 同步执行
        /// </summary>
        public object DoWork(Control p_Reference, Return_Handler p_Return_Handler, string Key, object Value, object Parameter, object UserState)
        {
            if (p_Reference.InvokeRequired)
            {
                return p_Reference.Invoke(_Return_Foreach, p_Reference, p_Return_Handler, Key, Value, Parameter, UserState);
            }
            else
            {
                return p_Return_Handler(Key, Value, Parameter, UserState);
            }
        }

        /// <summary>
        /// 异步执行
        /// </summary>
        public object DoWorkAsync(Control p_Reference, Return_Handler p_Return_Handler, string Key, object Value, object Parameter, object UserState)
        {
            if (p_Reference.InvokeRequired)
            {
                // Returns the IAsyncResult from BeginInvoke rather than the handler's value, so
                // the kind of object returned depends on the calling thread.
                return p_Reference.BeginInvoke(_Return_Foreach, p_Reference, p_Return_Handler, Key, Value, Parameter, UserState);
            }
            else
            {
                return p_Return_Handler(Key, Value, Parameter, UserState);
            }
        }
    }
}
