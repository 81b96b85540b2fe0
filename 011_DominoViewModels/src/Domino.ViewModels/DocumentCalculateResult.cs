/*
 * Extends CommonResponse with one entry per calculated document; the constructor starts Errors and
 * Documents empty so results can be appended.
 */
using Domino.CommonResource;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class DocumentCalculateResult : CommonResponse
	{
		public DocumentCalculateResult()
		{
			Errors = new List<ErrorMessage>();
			Documents = new List<DocumentCalculated>();
		}

		public List<DocumentCalculated> Documents { get; set; }
	}
}
