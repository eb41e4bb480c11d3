namespace Ionic.Zlib
{
    /// <summary>
    /// The stage a deflate step reached after consuming input; NeedMore is zero, so a
    /// default-initialized value reads as needing more data.
    /// </summary>
    internal enum BlockState
    {
        /// <summary>
        /// need more data
        /// </summary>
        NeedMore = 0,      

        /// <summary>
        /// block done
        /// </summary>
        BlockDone,         

        /// <summary>
        /// finish started, need only more output at next deflate
        /// </summary>
        FinishStarted,     

        /// <summary>
        /// finish done, accept no more input or output
        /// </summary>
        FinishDone          
    }

}
