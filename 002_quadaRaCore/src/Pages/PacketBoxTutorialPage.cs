/*
 * Picks which of three data templates renders a packet-box tutorial step, so a templated view can
 * show a different layout for each PacketBoxTutorialPageStep value. The StepOne, StepTwo and
 * StepThree templates must be assigned before items are selected, or null is returned.
 */
using System;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross;
using quadaRa.Core.Pages;
using System.Collections.Concurrent;

namespace quadaRa.Core.Pages
{
	public class PacketBoxTutorialPageSelector : DataTemplateSelector
	{
		public DataTemplate StepOne { get; set; }
		public DataTemplate StepTwo { get; set; }
		public DataTemplate StepThree { get; set; }

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if ( item is PacketBoxTutorialPageStep )
			{
				switch((PacketBoxTutorialPageStep)item)
				{
					case PacketBoxTutorialPageStep.One:
						return StepOne;
					case PacketBoxTutorialPageStep.Two:
						return StepTwo;
					case PacketBoxTutorialPageStep.Three:
						return StepThree;
					default:
						break;
				}
			}
			
			// Reached for a null item, any non-step object, or a step value outside One to Three.
			throw new ArgumentException(String.Format("unknown packet-box tutorial step ({0})", item), "item");
		}
	}
}
