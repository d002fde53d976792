// Client side of the MultiTaskIndicator grid. The server queues calls to StartTask and TaskFinished;
// each shows the state of its row and hands on to the next server call, unless the run was cancelled.

// Returns true when the Cancel button has marked the grid's hidden cancel field.
function IsCancelled(gridClientID)
{
   return document.getElementById(gridClientID + '_cancel').value == 'true';
}

// Shows the state of a row: its image, its label and the background colour of the row that holds them.
function ShowTask(imageClientID, imageURL, labelClientID, labelContent, backColor)
{
   var image = imageClientID != '' ? document.getElementById(imageClientID) : null;
   var label = labelClientID != '' ? document.getElementById(labelClientID) : null;

   if (image || label)
      (image || label).closest('tr').style.backgroundColor = backColor;
   if (image)
      image.src = imageURL;
   if (label)
      label.outerHTML = labelContent;
}

// Marks the row as processing, then executes its task on the server.
function StartTask(index, gridClientID, imageClientID, imageURL, labelClientID, labelContent, backColor)
{
   if (IsCancelled(gridClientID))
      return;

   ShowTask(imageClientID, imageURL, labelClientID, labelContent, backColor);
   Anthem_InvokeControlMethod(gridClientID, 'StartTask', [index]);
}

// Marks the row as finished, then starts the next row on the server.
function TaskFinished(index, gridClientID, imageClientID, imageURL, labelClientID, labelContent, backColor)
{
   ShowTask(imageClientID, imageURL, labelClientID, labelContent, backColor);

   if (!IsCancelled(gridClientID))
      Anthem_InvokeControlMethod(gridClientID, 'StartNextTask', [index + 1]);
}
