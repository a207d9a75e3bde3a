/*
 * Declares interfaces for objects that supply a user, a simplified user, or a status with its
 * type, plus the sizes a status picture comes in.
 */
using System;
using CaldeVia;
using Newtonsoft.Json.Linq;

namespace dratania.Models
{
    public interface IGetUser
    {
        RawUser GetUser();
    }
    public interface IGetSimpleUser
    {
        SimpleUser GetSimpleUser();
    }

    public interface IGetStatus
    {
        RawStatus GetStatus();
        Type GetType();
    }

    /// <summary>
    /// 微博图片尺寸
    /// </summary>
    public enum StatusPicSize
    {
        thumbnail,
        middle,
        original
    }

}
