/*
 * Builds one shared context menu for chat items and sends each entry's command to the chat item
 * last passed to SetActions. The static constructor creates the menu once with a primary entry,
 * then inserts five more entries ahead of it, each wired to its own handler. Callers set the
 * target with SetActions, toggle entries with the Set...Visible methods, then call Show. Losing
 * focus tells the target the menu closed and drops it, while CloseAndRelease closes the menu and
 * drops the target without that notice.
 */
using ESBasic.Helpers;
using CPF.Controls;
using CPF.Drawing;
using CPF;
using EvteMex.Flat.Linux.Controls.Templates;
using StatusNotifications;
using Resources;


namespace ContextMenus
{
   internal class EditorContextMenu
   {
      private static FlatContextMenuA menu ;
      /// <summary>
      /// Target of every click handler. It is null until SetActions runs, and becomes null again
      /// after focus loss or CloseAndRelease.
      /// </summary>
      private static IChatItem chatItem ;
      /// <summary>
      /// The five inserted entries are kept in fields so the visibility setters can reach them. The
      /// primary entry has no field and no setter.
      /// </summary>
      private static FlatMenuItemA firstItem ;
      private static FlatMenuItemA secondItem ;
      private static FlatMenuItemA thirdItem ;
      private static FlatMenuItemA fourthItem ;
      private static FlatMenuItemA fifthItem ;
      /// <summary>
      /// Runs once, before any static member is first used, so the menu and its entries exist
      /// before Show or any setter touches them.
      /// </summary>
      static EditorContextMenu ()
      {
         menu = new FlatContextMenuA ()
         {
            FontFamily = StringDecryptor .GetStringAt ( 1692 ),
            FontStyle = FontStyles .Normal
         } ;
         // The primary entry is the array's only element, so it ends up last after the five
         // inserts.
         menu .Items = new UIElement []
         {
            new FlatMenuItemA ()
            {
               Header = StringDecryptor .GetStringAt ( 19438 ),
               Commands =
               {
                  { StringDecryptor .GetStringAt ( 3344 ), ( e , g ) => OnPrimaryItemClick ( e , g as RoutedEventArgs ) }
               }
            }
         } ;
         // Focus loss is the only path that calls OnContextMenuClosed on the target.
         menu .LostFocus += OnLostFocus ;

         fourthItem = new FlatMenuItemA ()
         {
            Header = StringDecryptor .GetStringAt ( 30790 ),
            Commands =
            {
               { StringDecryptor .GetStringAt ( 3344 ), ( e , g ) => OnFourthItemClick ( e , g as RoutedEventArgs ) }
            }
         } ;
         secondItem = new FlatMenuItemA ()
         {
            Header = StringDecryptor .GetStringAt ( 30798 ),
            Commands =
            {
               { StringDecryptor .GetStringAt ( 3344 ), ( e , g ) => OnSecondItemClick ( e , g as RoutedEventArgs ) }
            }
         } ;
         thirdItem = new FlatMenuItemA ()
         {
            Header = StringDecryptor .GetStringAt ( 10518 ),
            Commands =
            {
               { StringDecryptor .GetStringAt ( 3344 ), ( e , g ) => OnThirdItemClick ( e , g as RoutedEventArgs ) }
            }
         } ;
         firstItem = new FlatMenuItemA ()
         {
            Header = StringDecryptor .GetStringAt ( 30806 ),
            Commands =
            {
               { StringDecryptor .GetStringAt ( 3344 ), ( e , g ) => OnFirstItemClick ( e , g as RoutedEventArgs ) }
            }
         } ;
         fifthItem = new FlatMenuItemA ()
         {
            Header = StringDecryptor .GetStringAt ( 30586 ),
            Commands =
            {
               { StringDecryptor .GetStringAt ( 3344 ), ( e , g ) => OnFifthItemClick ( e , g as RoutedEventArgs ) }
            }
         } ;
         // Each Insert goes to index 0, so these run in reverse of the shown order. The result is
         // first, third, second, fourth, fifth, then the entry from the Items array.
         menu .Items .Insert ( 0 , fifthItem ) ;
         menu .Items .Insert ( 0 , fourthItem ) ;
         menu .Items .Insert ( 0 , secondItem ) ;
         menu .Items .Insert ( 0 , thirdItem ) ;
         menu .Items .Insert ( 0 , firstItem ) ;
      }
      /// <summary>
      /// The menu takes focus before opening, so a later loss of focus runs OnLostFocus.
      /// </summary>
      public static void Show ( )
      {
         menu .Focus () ;
         menu .IsOpen = true ;
      }
      public static void Hide ( )
      {
         // Hide also focuses the menu before closing it, so the target stays set until focus moves
         // away.
         menu .Focus () ;
         menu .IsOpen = false ;
      }
      public static bool IsShowing ()
      {
         return menu .IsOpen ;
      }
      /// <summary>
      /// Notifies the current target, if there is one, and then clears it. A new SetActions call is
      /// needed before the next click.
      /// </summary>
      private static void OnLostFocus ( object e , RoutedEventArgs g )
      {
         chatItem ?.OnContextMenuClosed () ;
         chatItem = null ;
      }
      /// <summary>
      /// Unlike focus loss, this closes and clears without calling OnContextMenuClosed on the
      /// target.
      /// </summary>
      public static void CloseAndRelease ()
      {
         menu .IsOpen = false ;
         chatItem = null ;
      }
      /// <summary>
      /// Each handler forwards to the matching Execute method on chatItem. SetActions must have run
      /// first, because the handlers call chatItem directly with no null check.
      /// </summary>
      private static void OnFifthItemClick ( object e , RoutedEventArgs g )
      {
         chatItem .ExecuteFifthAction () ;
      }
      private static void OnFirstItemClick ( object e , RoutedEventArgs g )
      {
         chatItem .ExecuteFirstAction () ;
      }
      private static void OnPrimaryItemClick ( object e , RoutedEventArgs g )
      {
         chatItem .ExecutePrimaryAction () ;
      }
      private static void OnThirdItemClick ( object e , RoutedEventArgs g )
      {
         chatItem .ExecuteThirdAction () ;
      }
      private static void OnFourthItemClick ( object e , RoutedEventArgs g )
      {
         chatItem .ExecuteFourthAction () ;
      }
      private static void OnSecondItemClick ( object e , RoutedEventArgs g )
      {
         chatItem .ExecuteSecondAction () ;
      }
      /// <summary>
      /// Replaces any earlier target without notifying it.
      /// </summary>
      public static void SetActions ( IChatItem e )
      {
         chatItem = e ;
      }
      /// <summary>
      /// Each setter maps true to Visible and false to Collapsed for one entry. The primary entry
      /// stays shown.
      /// </summary>
      public static void SetFirstItemVisible ( bool e )
      {
         firstItem .Visibility = e ? Visibility .Visible : Visibility .Collapsed ;
      }
      public static void SetSecondItemVisible ( bool e )
      {
         secondItem .Visibility = e ? Visibility .Visible : Visibility .Collapsed ;
      }
      public static void SetFourthItemVisible ( bool e )
      {
         fourthItem .Visibility = e ? Visibility .Visible : Visibility .Collapsed ;
      }
      public static void SetThirdItemVisible ( bool e )
      {
         thirdItem .Visibility = e ? Visibility .Visible : Visibility .Collapsed ;
      }
      public static void SetFifthItemVisible ( bool e )
      {
         fifthItem .Visibility = e ? Visibility .Visible : Visibility .Collapsed ;
      }
   }
}
