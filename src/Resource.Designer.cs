#pragma warning disable 1591

namespace SimpleNotes {
	
	
	public partial class Resource {
		
		public partial class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Boolean
		{
			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int mtrl_btn_textappearance_all_caps = 2130968578;
			
			static Boolean()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f080000
			public const int action_settings = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int delete_note = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int fab = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int listview_note_TextView = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int note_body = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int note_recycler_view = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int note_title = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int note_toolbar = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int save_note = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int settings_button = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int settings_endpoint = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int settings_password = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int settings_username = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int swipeRefreshLayout = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int toolbar = 2131230734;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0b0000
			public const int activity_main = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int activity_note = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int note_item = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int settings_activity = 2131427331;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Menu
		{
			
			// aapt resource value: 0x7f0d0000
			public const int menu_main = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int note_menu = 2131558401;
			
			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu()
			{
			}
		}
	}
}
#pragma warning restore 1591
