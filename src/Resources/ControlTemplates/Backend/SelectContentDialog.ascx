<%@ Control Language="C#" %>
<div class="selectContentDialog">
    <h3>Select an event</h3>
    <p>Choose the event to use.</p>
</div>
