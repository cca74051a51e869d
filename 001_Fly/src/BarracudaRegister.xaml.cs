/*
 * Registration window that collects login, business and contact details, checks them and sends
 * them with MasterUser to IdeaAuthenticate.Register. The constructor fills the country box from
 * system culture data and pre-fills the local UTC offset. SaveButton_Click stops at the first
 * failing check, then locks the save button until the authenticator reports back.
 */
namespace Fly
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Globalization;
	using System.Security.Cryptography.X509Certificates;
	using System.Net.NetworkInformation;
	using System.Security.Principal;
	using System.Linq;
	using Privemex.Framework;
	
	public partial class BarracudaRegister : IdeaWindow
	{
		public string MasterUser { get; set; }
		
		/// <summary>
		/// Several cultures share one region, so the Contains check keeps each English country name
		/// only once before sorting.
		/// </summary>
		List<string> GetCountryList() {
			List<string> countries = new List<string>();
		    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures)) {
		        RegionInfo info = new RegionInfo(culture.Name);
		        if (!countries.Contains(info.EnglishName)){
		        	countries.Add(info.EnglishName);
		        }
		    }
		    countries.Sort();
		    return countries;
		}
		
		/// <summary>
		/// Stays 25 if reading the time zone fails; otherwise keeps only whole hours, so a +05:30
		/// zone gives 5.
		/// </summary>
		int hoursOffset = 25;
		
		IdeaMessage msg = new IdeaMessage();
		
		public BarracudaRegister()
		{
			InitializeComponent();
			foreach(var country in GetCountryList()){
			   Country.Items.Add(country);
			}
			Country.Text = "Egypt";
			City.Text = "Cairo";
			try{
			    var tz = TimeZone.CurrentTimeZone;
			    hoursOffset = tz.GetUtcOffset(DateTime.Now).Hours;
				TimeZoneOffset._Text = hoursOffset.ToString();
			}
			catch{
			}
		}

		void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		
		void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// Checks run in form order and return at the first invalid field.
			if(!Engines.IsVaildated(Login, controlsValidationEnum.sString, LoginLabel)) return;
			// Tested on the text as typed: at least two characters, starting with a lowercase
			// letter, @, _ or #, then lowercase letters, digits, _, @ or $.
			if(!Engines.IsRegexMatchExists(Login.Text,@"^[a-z@_#][a-z0-9_@$]+$")){
				MessageBox.Show("loginNotValid".Translate());
				Login.Focus();
				Login.SelectAll();
				return;
			}
			if(!Engines.IsVaildated(Password, controlsValidationEnum.sString, PasswordLabel)) return;
			if(!Engines.IsVaildated(BusinessName, controlsValidationEnum.sString, BusinessNameLabel)) return;
			if(!Engines.IsVaildated(City, controlsValidationEnum.sString, CityLabel)) return;
			if(!Engines.IsVaildated(TimeZoneOffset, controlsValidationEnum.sNumeric, TimeZoneOffset)) return;
			if(!Engines.IsVaildated(ResponsiblePerson, controlsValidationEnum.sString, ResponsiblePerson)) return;
			if(!Engines.IsVaildated(Email, controlsValidationEnum.sEmail, Email)) return;
			if(!Engines.IsVaildated(Telephone, controlsValidationEnum.sString, Telephone)) return;
			if(Password.Password.CompareTo(Repeat.Password)!=0){
				msg.MessageBox("PasswordConfirmNotMatch".Translate(), 10);
				Repeat.Focus();
				return;
			}
			// Blocks a second click while registration is pending; only the failure handler
			// re-enables it.
			SaveButton.IsEnabled = false;
			IdeaAuthenticate auth = new IdeaAuthenticate();
			auth._OnRegisterFailed += ()=>{SaveButton.IsEnabled = true;};
			auth._OnRegisterSuccess += ()=>{
				// Closing and the success message are sent through this window's dispatcher, since
				// the event may arrive off the UI thread.
				Engines.InvokeIfRequired(this.Dispatcher, new Action(()=>{
					Close();
					msg.MessageBox("doneSuccessfully".Translate(), 10);
				}), System.Windows.Threading.DispatcherPriority.Normal);
				
			};
			auth
			 .Register(this, 
			          Login.Text.ToLower(),
			          Password.Password,
			          BusinessName.Text,
			          Country.Text,
			          City.Text,
			          TimeZoneOffset._Text.ToInt(),
			          ResponsiblePerson._Text,
			          Email._Text,
			          Telephone._Text,
			          MasterUser
			          );
		}
		
		class IpDataClass
		{
			public string ip {get;set;}
			public string city {get;set;}
			public string country_name {get;set;}
			public string country_code {get;set;}
			public string calling_code {get;set;}
		}
	}
}
