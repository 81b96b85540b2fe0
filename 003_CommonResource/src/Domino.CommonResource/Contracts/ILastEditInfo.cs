/*
 * Last editor, with a nullable time of the latest edit.
 */
using System;

namespace Domino.CommonResource.Contracts
{
    public interface ILastEditInfo
    {
        string LastEditor { get; set; }
        DateTime? LastEditTime { get; set; }
    }
}
