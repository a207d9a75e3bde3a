/*
 * Holds the three outgoing requests a comment, repost or reply screen can send, together with the
 * Comment object being acted on. The requests are fixed at construction and cannot be replaced
 * from outside; only their response callbacks can be changed later through ReSetVMCallBack, so a
 * different view model can take over handling replies without rebuilding the requests.
 */
using Newtonsoft.Json.Linq;
using System;
using dratania.APIs;
using dratania.Models;

namespace dratania.ViewModels
{
    public class CommentNRepostTranslate
    {
        PostStringAPI _repostStatus;
        PostStringAPI _commentStatus;
        PostStringAPI _replyStatus;
        Comment _comment;

        /// <summary>
        /// Any of the three may be null; ReSetVMCallBack skips null requests, so a screen can pass
        /// only the actions it supports.
        /// </summary>
        public CommentNRepostTranslate(PostStringAPI comment, PostStringAPI repost, PostStringAPI reply)
        {
            Comment = comment;
            Repost = repost;
            Reply = reply;
        }
        /// <summary>
        /// 重置发送API的回调处理函数
        /// </summary>
        /// <param name="commentCB"></param>
        /// <param name="repostCB"></param>
        /// <param name="replyCB"></param>
        public void ReSetVMCallBack(Action<Models.NetWorker.HttpWorkerResponse> commentCB, Action<Models.NetWorker.HttpWorkerResponse> repostCB, Action<Models.NetWorker.HttpWorkerResponse> replyCB)
        {
            // Each callback is set only on the matching request, and null requests are skipped;
            // passing a null callback clears that request's CallbackVM.
            if (Comment != null)
            {
                Comment.CallbackVM = commentCB;
            }
            if (Repost != null)
            {
                Repost.CallbackVM = repostCB;
            }
            if (Reply != null)
            {
                Reply.CallbackVM = replyCB;
            }
        }
        /// <summary>
        /// 转发状态
        /// </summary>
        public PostStringAPI Repost
        {
            get { return _repostStatus; }
            private set { _repostStatus = value; }
        }
        /// <summary>
        /// 评论
        /// </summary>
        public PostStringAPI Comment
        {
            get { return _commentStatus; }
            private set { _commentStatus = value; }
        }
        /// <summary>
        /// 评论给
        /// </summary>
        public PostStringAPI Reply
        {
            get { return _replyStatus; }
            private set { _replyStatus = value; }
        }
        
        /// <summary>
        /// Unlike the three request properties, CommentOB is publicly settable and is not touched
        /// by the constructor, so it stays null until set.
        /// </summary>
        public Comment CommentOB
        {
            get { return _comment; }
            set { _comment = value; }
        }
    }
}
