/*
 * Declares an empty marker attribute with no properties or behavior.
 */
using System;
using PelnoVik.Processor;
using PelnoVik.Tools;

namespace PelnoVik.Tools.Annotations
{
	public class DomainAnnotation : Attribute
	{
		public DomainAnnotation()
		{
		}
	}


}
